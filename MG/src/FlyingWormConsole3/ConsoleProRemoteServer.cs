/*
 * A Unity component whose only behavior is logging, on Awake, that the remote console server is
 * off unless the build is Development or defines DEBUG.
 */
namespace FlyingWormConsole3
{
    using System;
    using System.Diagnostics;
    using System.Net.Sockets;
    using UnityEngine;
    using Debug = UnityEngine.Debug;

    public class ConsoleProRemoteServer : MonoBehaviour
    {
	    public int  port        = 51000;
	    public bool useNATPunch = false;

	    public void Awake()
	    {
		    Debug.Log("Console Pro Remote Server is disabled in release mode, please use a Development build or define DEBUG to use it");
	    }
    }
}
