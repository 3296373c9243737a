/*
 * Before the first scene loads, asks the Windows multimedia library for the waveform output
 * devices and, if there are none, queues a localized menu message.
 */
using System.Runtime.InteropServices;
using UnityEngine;
public class CheckSoundDevices : MonoBehaviour
{
	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
	private static void OnBeforeSceneLoadRuntimeMethod()
	{
		if(Win32.GetSoundDevices().Length == 0)
			MessageWindowWithQueueController.AddMessageInQueue(LocalizationController.GetLocalizedString("Menu", "menu_no_sound_message"));
	}

	public class Win32
	{
		/// <summary>
		/// These imports call winmm.dll, so they work only on Windows.
		/// </summary>
		[DllImport("winmm.dll", SetLastError = true, ExactSpelling = false)]
		private static extern uint waveOutGetNumDevs();

		[DllImport("winmm.dll", SetLastError = true, CharSet = CharSet.Auto, ExactSpelling = false)]
		public static extern uint waveOutGetDevCaps(uint hwo, ref WAVEOUTCAPS pwoc, uint cbwoc);

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		public struct WAVEOUTCAPS
		{
			public ushort wMid;
			public ushort wPid;
			public uint vDriverVersion;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
			public string szPname;
			public uint dwFormats;
			public ushort wChannels;
			public ushort wReserved1;
			public uint dwSupport;
		}

		public static string[] GetSoundDevices()
		{
			// Each device index from 0 to count minus one is queried into the same reused struct,
			// and its name, at most 32 characters, is copied out. Zero devices give an empty
			// array.
			uint soundDevicesCount = waveOutGetNumDevs();
			string[] soundDevices = new string[soundDevicesCount];

			WAVEOUTCAPS capabilities = new WAVEOUTCAPS();

			for (uint i = 0; i < soundDevicesCount; i++)
			{
				waveOutGetDevCaps(i, ref capabilities, (uint)Marshal.SizeOf(capabilities));

				soundDevices[i] = capabilities.szPname;
			}

			return soundDevices;
		}
	}
}
