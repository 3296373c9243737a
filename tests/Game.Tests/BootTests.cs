using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using StandIn;
using UnityEngine.SceneManagement;
using Xunit;
using LogType = UnityEngine.LogType;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class BootTests
{
    [Fact]
    public void Boot_reaches_first_standard_scene_through_SceneTransition_and_saves_it()
    {
        var home = Directory.CreateTempSubdirectory("mg-home-").FullName;
        try
        {
            Assert.True(BootScene.Boot(home), "the game did not reach the player's current scene");
            Assert.Equal(EditionType.CollectorsEdition, EditionManager.Instance.CurrentEdition);

            // Initializator sent the new player to the first standard-level scene, through the fader scene.
            Assert.Equal(BootScene.FirstSceneStandartLevel, BootScene.CurrentSceneName);
            Assert.Equal(new[] { BootScene.Name, BootScene.FaderScene, BootScene.FirstSceneStandartLevel }, BootScene.LoadedScenes);
            Assert.False(SceneManager.GetSceneByName(BootScene.Name).isLoaded);
            Assert.Null(UnityEngine.Object.FindObjectOfType<Initializator>());

            // The player's file under the temporary home holds the current scene under its mode-scoped key.
            var file = Path.Combine(SaveFileController.GetSaveFolder(), "save0.json");
            Assert.StartsWith(home, file);
            var saved = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllLines(file)[0]);
            var key = "standart_" + PlayerInfo.Instance.CurrentSceneKey;
            Assert.Equal(BootScene.FirstSceneStandartLevel, saved[key]);

            // Loaded afresh from disk through SaverAdapter, the save gives the same scene.
            PlayerInfo.Instance.LoadPlayer(0);
            PlayerInfo.Instance.SetCurrentLevelMode(PlayerInfo.LevelMode.standart);
            Assert.Equal(BootScene.FirstSceneStandartLevel, SaverAdapter.GetString(PlayerInfo.Instance.CurrentSceneKey));
            Assert.Equal(BootScene.FirstSceneStandartLevel, PlayerInfo.Instance.GetCurrentScene());

            // No error or exception was logged on the way.
            Assert.Empty(Engine.Logs.Where(l => l.Type != LogType.Log && l.Type != LogType.Warning)
                .Select(l => l.ToString()));
        }
        finally
        {
            Engine.Reset();
            Directory.Delete(home, true);
        }
    }
}
