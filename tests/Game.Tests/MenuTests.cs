/*
 * Tests the menu side of the game: rebinding keys through ControlVehicleManagement and
 * GlobalVehicleInputManagement, the vehicle menu with its kept roster and scene holders, the
 * unlock screen, restarting a finished race and switching which car the player drives.
 * ControlsScene and Menu build scenes from plain objects. Menu is registered with
 * Host.RegisterScene so Host.LoadScene and SceneManager.LoadScene can rebuild it, which lets tests
 * see which objects survive a reload. PlayerPrefs carry bindings and unlocks from one scene to the
 * next.
 */
using System.Linq;
using E7.Introloop;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Jobs 24-28: key rebinding, menus and unlocks, the unlock screen, restarting a race and handing
// control from car to car.
public class MenuTests
{
    /// <summary>
    /// Set by ControlsScene. reserved is the warning label, created inactive, that reports a
    /// refused key.
    /// </summary>
    static ControlVehicleManagement controls;
    static Text reserved;

    static Text Label(string button) => controls.transform.Find(button + "Button").GetComponentInChildren<Text>();

    static void ControlsScene()
    {
        Host.Reset();
        Host.Build(() =>
        {
            RaceScene.Make("InputBindings").AddComponent<GlobalVehicleInputManagement>();
            GameObject menu = RaceScene.Make("ControlsMenu");
            controls = menu.AddComponent<ControlVehicleManagement>();
            // Eight buttons, each with a child Text that Label finds by the button name followed
            // by Button.
            foreach (string button in new[] { "Forward", "Backward", "Left", "Right", "Brake", "Boost", "Drift", "Ability" })
                RaceScene.Label("Text", RaceScene.Make(button + "Button", menu));
            reserved = RaceScene.Label("Reserved", RaceScene.Make("Warnings"), false);
            controls.reservedButtonText = reserved;
        });
        // One frame so the labels show the current bindings before a test reads them.
        Host.Step(1);
    }

    /// <summary>
    /// Mirrors a player rebinding: the label to update is sent first, then the action is opened for
    /// assignment. A held modifier is pressed before the key and released after it, and two frames
    /// let the press be seen.
    /// </summary>
    static void Assign(string action, string button, KeyCode key, KeyCode held = KeyCode.None)
    {
        controls.SendText(Label(button));
        controls.StartAssignment(action);
        if (held != KeyCode.None) Host.Press(held);
        Host.Press(key);
        Host.Step(2);
        Host.Release(key);
        if (held != KeyCode.None) Host.Release(held);
        Host.Step(1);
    }

    [Fact]
    public void RebindingSavesTheKeyShowsItAndANewBindingSetDrivesWithIt()
    {
        ControlsScene();
        Assert.Equal("W", Label("Forward").text);
        Assert.Equal("LeftShift", Label("Boost").text);
        Assign("boost", "Boost", KeyCode.W);
        // Taking W for boost shows W on Boost and turns Forward's label to ??, since the two would
        // share the key. The key is also saved in PlayerPrefs under the action's name.
        Assert.Equal(KeyCode.W, GlobalVehicleInputManagement.GVIM.boost);
        Assert.Equal("W", Label("Boost").text);
        Assert.Equal("??", Label("Forward").text);
        Assert.Equal("W", PlayerPrefs.GetString("boost", null));
        // Binding the same action again overwrites the saved value.
        Assign("boost", "Boost", KeyCode.X);
        Assert.Equal("X", PlayerPrefs.GetString("boost", null));

        // With the bindings object destroyed, the race scene makes a new one that reads boost as X
        // from PlayerPrefs. Pressing X must then boost the player's car.
        Object.Destroy(GlobalVehicleInputManagement.GVIM.gameObject);
        Host.Step(1);
        GameObject player = Scenes.Race(null, false);
        Assert.Equal(KeyCode.X, GlobalVehicleInputManagement.GVIM.boost);
        Host.Step(1);
        Host.Press(KeyCode.X);
        Host.Step(2);
        Assert.True(player.GetComponent<InputManager>().boost);
    }

    [Fact]
    public void ShiftWinsReservedKeysAreRefusedAndASecondRequestWaits()
    {
        ControlsScene();
        // Z pressed while RightShift is held binds RightShift itself.
        Assign("drift", "Drift", KeyCode.Z, KeyCode.RightShift);
        Assert.Equal(KeyCode.RightShift, GlobalVehicleInputManagement.GVIM.drift);

        // Escape is refused: the warning names the key and is shown, brake keeps Space, and
        // nothing is saved.
        Assign("brake", "Brake", KeyCode.Escape);
        Assert.Equal("Escape is a reserved key!", reserved.text);
        Assert.True(reserved.gameObject.activeSelf);
        Assert.Equal(KeyCode.Space, GlobalVehicleInputManagement.GVIM.brake);
        Assert.Null(PlayerPrefs.GetString("brake", null));

        // A second StartAssignment while ability still waits has no effect. Q goes to ability,
        // forward keeps W, and the earlier warning is hidden again.
        controls.SendText(Label("Ability"));
        controls.StartAssignment("ability");
        controls.StartAssignment("forward");
        Host.Press(KeyCode.Q);
        Host.Step(2);
        Assert.Equal(KeyCode.Q, GlobalVehicleInputManagement.GVIM.ability);
        Assert.Equal(KeyCode.W, GlobalVehicleInputManagement.GVIM.forward);
        Assert.False(reserved.gameObject.activeSelf);
    }

    /// <summary>
    /// A display prefab: a vehicle that turns in place, with a camera under CarFollow that the
    /// unlock screen renders from.
    /// </summary>
    static GameObject Display(string name)
    {
        GameObject vehicle = RaceScene.Make(name);
        vehicle.AddComponent<RotateObject>();
        RaceScene.Make("Main Camera", RaceScene.Make("CarFollow", vehicle)).AddComponent<Camera>();
        return Host.Prefab(vehicle);
    }

    // The vehicle menu: the kept roster and scene holders, the selection canvas and its toggles.
    static void Menu()
    {
        // The roster holds both vehicles in the full list and the selectable list. lockedOption is
        // the material expected on a locked vehicle's border.
        GlobalVehicle roster = RaceScene.Make("GlobalVehicle").AddComponent<GlobalVehicle>();
        roster.lockedOption = new Material("Locked");
        foreach (string name in new[] { "Raider1", "MegaTruck" })
        {
            GameObject vehicle = Display(name);
            roster.globalVehicles.Add(new GlobalVehicle.VehicleBank { Vehicle = vehicle });
            roster.globalSelectableVehicles.Add(new GlobalVehicle.VehicleBank { Vehicle = vehicle });
        }
        RaceScene.Make("GlobalScene").AddComponent<GlobalScene>();
        GameObject canvas = RaceScene.Make("Canvas");
        canvas.AddComponent<VehicleSelectionCanvas>();
        RaceScene.Make("Background", canvas);
        // BackgroundControls starts inactive. MoveToControls and MoveToVehicleSelection swap which
        // of the two backgrounds is active.
        RaceScene.Make("BackgroundControls", canvas).SetActive(false);
        foreach (string mode in new[] { "Easy", "Standard", "Aggressive" })
            RaceScene.Make(mode + "Toggle", canvas).AddComponent<Toggle>();
        // MegaTruck, the second selectable vehicle, is shown with a Border image. With only
        // Raider1 unlocked, that border is expected to take the locked material.
        GameObject shown = Object.Instantiate(roster.globalSelectableVehicles[1].Vehicle);
        shown.GetComponent<RotateObject>().border = RaceScene.Make("Border", canvas).AddComponent<RawImage>();
        RaceScene.Make("MenuManager").AddComponent<MenuManagement>();
    }

    [Fact]
    public void MenusKeepTheFirstRosterLoadUnlocksAndSelectTheDifficulty()
    {
        Host.Reset();
        // Only unlocked_Raider1 is stored, so the roster's unlocked list must hold Raider1 alone.
        PlayerPrefs.SetString("unlocked_Raider1", "Raider1");
        Host.RegisterScene("MainMenu", Menu);
        Host.LoadScene("MainMenu");
        GlobalVehicle roster = GlobalVehicle.Instance;
        GlobalScene scenes = GlobalScene.Instance;
        Assert.Equal(new[] { "Raider1" }, roster.unlockedVehicles.Select(v => v.name));
        Host.Step(1);
        // With the difficulty left at its default, the Easy toggle is selected.
        Assert.Equal("EasyToggle", Host.Selected.name);
        Assert.Equal(roster.lockedOption, GameObject.Find("Border").GetComponent<RawImage>().material);

        roster.currentDifficulty = DifficultyMode.Aggressive;
        // After a real reload the first roster and scene holder are kept, and the copies Menu
        // builds are gone, one of each. The selected toggle now follows the Aggressive difficulty.
        SceneManagerLoad("MainMenu");
        Assert.Same(roster, GlobalVehicle.Instance);
        Assert.Same(scenes, GlobalScene.Instance);
        Assert.Single(Object.FindObjectsOfType<GlobalVehicle>());
        Assert.Single(Object.FindObjectsOfType<GlobalScene>());
        Assert.Equal("AggressiveToggle", Host.Selected.name);

        VehicleSelectionCanvas canvas = Object.FindObjectsOfType<VehicleSelectionCanvas>().Single();
        canvas.MoveToControls();
        // GameObject.Find returns only active objects, so null here means Background was
        // deactivated.
        Assert.Null(GameObject.Find("Background"));
        Assert.NotNull(GameObject.Find("BackgroundControls"));
        canvas.MoveToVehicleSelection();
        Assert.NotNull(GameObject.Find("Background"));
        Assert.Null(GameObject.Find("BackgroundControls"));
    }

    static void SceneManagerLoad(string name)
    {
        // Loads through Unity's SceneManager, then steps two frames so the new scene's objects
        // have started.
        UnityEngine.SceneManagement.SceneManager.LoadScene(name);
        Host.Step(2);
    }

    [Fact]
    public void UnlockScreenShowsTheNewVehicleAndReturnsToTheMenu()
    {
        Host.Reset();
        Host.RegisterScene("MainMenu", Menu);
        Host.RegisterScene("Unlocked", () =>
        {
            RaceScene.Make("UnlockedSpawn").transform.position = new Vector3(5f, 0f, 5f);
            RaceScene.Make("UnlockedView").AddComponent<RawImage>();
            RaceScene.Make("VehicleView").AddComponent<RawImage>().texture = new RenderTexture(256, 256, 24);
            RaceScene.Make("Unlocked").AddComponent<Text>();
            RaceScene.Make("Continue").AddComponent<Button>();
            RaceScene.Make("MenuManager").AddComponent<MenuManagement>();
            RaceScene.Make("UnlockManager").AddComponent<UnlockManager>();
        });
        Host.LoadScene("MainMenu");
        // The unlocked vehicle is set to the MegaTruck prefab before the unlock scene loads.
        GlobalVehicle.Instance.unlockedVehicle = GlobalVehicle.Instance.globalVehicles[1].Vehicle;
        SceneManagerLoad("Unlocked");

        // The scene must spawn a clone at UnlockedSpawn and point its camera into VehicleView's
        // texture. It also shows the name with a space, clears unlockedVehicle and leaves
        // UnlockedView without a material.
        GameObject shown = GameObject.Find("MegaTruck(Clone)");
        Assert.Equal(new Vector3(5f, 0f, 5f), shown.transform.position);
        Assert.Equal(GameObject.Find("VehicleView").GetComponent<RawImage>().texture, shown.GetComponentInChildren<Camera>().targetTexture);
        Assert.Equal("Mega Truck unlocked!", GameObject.Find("Unlocked").GetComponent<Text>().text);
        Assert.Null(GlobalVehicle.Instance.unlockedVehicle);
        Assert.Null(GameObject.Find("UnlockedView").GetComponent<RawImage>().material);
        Quaternion before = shown.transform.rotation;
        // Five frames of RotateObject must change the rotation.
        Host.Step(5);
        Assert.NotEqual(before.y, shown.transform.rotation.y);

        // Continue returns to the main menu, whose Background can then be found.
        GameObject.Find("Continue").GetComponent<Button>().onClick.Invoke();
        Host.Step(1);
        Assert.NotNull(GameObject.Find("Background"));
    }

    [Fact]
    public void RestartFillsTheRestartListsAndReloadsTheRace()
    {
        Host.Reset();
        // A race with two AI cars, built under the scene name Race.
        Host.Build(() => RaceScene.BuildRace(2), "Race");
        Host.Step(1);
        GameObject player = GameObject.FindGameObjectWithTag("Player");
        Transform rig = player.transform.Find("CarFollow");
        WayPointManager manager = player.GetComponent<WayPointManager>();
        BezierSpline line = manager.path.GetComponent<BezierSpline>();
        // Both AI racers finish before the player.
        foreach (GameObject car in GameObject.FindGameObjectsWithTag("AI").Append(player))
        {
            for (int i = 0; i < 3; i++)
            {
                car.transform.SetPositionAndRotation(line.GetPoint(0.985f), RaceScene.Facing(line, 0.985f));
                car.GetComponent<Rigidbody>().velocity = car.transform.forward * 15f;
                Host.Run(1.5f);
            }
        }
        Host.Run(3f);
        GlobalVehicle roster = GlobalVehicle.Instance;
        // RestartLevel acts at once: music paused, camera rig back under the player, tag Player
        // and AI off. The reload itself shows one frame later.
        GameObject.Find("FinishedMenu").GetComponent<FinishedMenuManagement>().RestartLevel();
        Assert.True(IntroloopPlayer.Instance.paused);
        Assert.Equal(player.transform, rig.parent);
        Assert.Equal("Player", player.tag);
        Assert.False(player.GetComponent<InputManager>().AI);
        Host.Step(1);
        // After the reload the roster is the same object, and its restart lists name the player's
        // Interceptor and both Raiders. A new Player-tagged car replaces the destroyed one.
        Assert.Same(roster, GlobalVehicle.Instance);
        Assert.Equal(new[] { "Interceptor" }, roster.restartVehiclesPlayer.Select(v => v.name));
        Assert.Equal(new[] { "Raider1", "Raider2" }, roster.restartVehiclesAI.Select(v => v.name));
        Assert.True(player == null);
        Assert.NotNull(GameObject.FindGameObjectWithTag("Player"));
    }

    [Fact]
    public void SwitchboardHandsThePlayersControlFromCarToCar()
    {
        GameObject[] cars = null;
        CarSwitchboard board = null;
        Scenes.Race(() =>
        {
            // Three AI cars at 0.6, 0.7 and 0.8 handed to the switchboard; the first is expected
            // to start player driven.
            cars = new[] { 0.6f, 0.7f, 0.8f }.Select(p => Scenes.Car("Car" + p, "AI", p)).ToArray();
            board = RaceScene.Make("Switchboard").AddComponent<CarSwitchboard>();
            board.cars = cars;
        });
        Host.Step(2);
        // The player's car has its CarFollow rig active, AI off and CarEngine disabled; every
        // other car is the reverse.
        void Check(int playerCar)
        {
            for (int i = 0; i < cars.Length; i++)
            {
                Assert.Equal(i == playerCar, cars[i].transform.Find("CarFollow").gameObject.activeSelf);
                Assert.Equal(i != playerCar, cars[i].GetComponent<InputManager>().AI);
                Assert.Equal(i != playerCar, cars[i].GetComponent<CarEngine>().enabled);
            }
        }
        // Press and release across two frames, so each tap counts once.
        void Tap(KeyCode key)
        {
            Host.Press(key);
            Host.Step(1);
            Host.Release(key);
            Host.Step(1);
        }
        // O moves forward and P back, both wrapping: from 0, O gives 1, P gives 0, P again gives
        // 2, and O gives 0.
        Check(0);
        Tap(KeyCode.O);
        Check(1);
        Tap(KeyCode.P);
        Tap(KeyCode.P);
        Check(2);
        Tap(KeyCode.O);
        Check(0);

        // With one car the key leaves it player driven.
        board.cars = new[] { cars[0] };
        Tap(KeyCode.O);
        Check(0);
    }
}
