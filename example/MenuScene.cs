// Scene 0, "mainmenu_mob": the main menu with its panels, weapon shop, settings, sector buttons,
// room list and store, wired as the scene binds them.
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace Example
{
    /// <summary>
    /// Host.Setup registers Build as the builder for "mainmenu_mob", which is scene 0.
    /// </summary>
    public static class MenuScene
    {
        /// <summary>
        /// Only these three maps get a sector panel. map_tutor and map_survive are levels with no
        /// button here.
        /// </summary>
        public static readonly string[] MenuMaps = { "map1", "map2", "map3" };

        public static void Build()
        {
            GameObject cam = Example.Build.Obj("Main Camera", null, typeof(Camera));
            cam.tag = "MainCamera";
            Transform canvas = Example.Build.Ui("Canvas", null).transform;

            // MainMenu sits on the light tagged MainLight, where Purchaser looks for it.
            GameObject menuObj = Example.Build.Obj("MainMenu", null, typeof(Light));
            menuObj.tag = "MainLight";
            var menu = menuObj.AddComponent<MainMenu>();
            menuObj.AddComponent<UnityADS>();

            Transform status = Example.Build.Ui("PurchaseStatusWindow", canvas).transform;
            menu.purchaseStatusWindow = status;
            menu.statusString = Example.Build.Text("StatusString", status);
            // The status window is hidden only after its text child is made, so it is built like
            // the other windows but starts off.
            status.gameObject.SetActive(false);
            menu.leaveADS = Hidden("LeaveADS", canvas);
            menu.weaponsContainer = Hidden("WeaponsContainer", canvas);
            menu.levelsContainer = Hidden("LevelsContainer", canvas);
            // These children are hidden in their own right, so showing levelsContainer leaves them
            // off until MainMenu turns them on.
            menu.multiplayerIndy = Hidden("MultiplayerIndy", menu.levelsContainer);
            menu.singleIndy = Hidden("SingleIndy", menu.levelsContainer);
            // The join button stays active inside levelsContainer. Its listener is added further
            // down, once the room list exists.
            menu.joinBtn = Example.Build.Button("JoinButton", menu.levelsContainer).transform;
            // The room list is a window of its own: while it connects no sector panel is active, since
            // each active LevelStart answers OnConnectedToMaster by creating a room.
            menu.joinList = Hidden("JoinList", canvas);

            menu.SettingsWindow = Hidden("SettingsWindow", canvas);
            menu.SettingsWindow.gameObject.AddComponent<Accordion>();
            menu.restartButton = Example.Build.Button("RestartButton", menu.SettingsWindow).transform;
            menu.resolGroup = Example.Build.Ui("ResolutionGroup", menu.SettingsWindow).AddComponent<ToggleGroup>();
            // Toggle i applies gains[i] when it turns on: Resolution0 gives 1, Resolution1 gives
            // 0.75 and Resolution2 gives 0.5. Turning a toggle off calls nothing, and the shared
            // group lets only one toggle be on at a time.
            float[] gains = { 1f, 0.75f, 0.5f };
            menu.resolSettings = new Toggle[3];
            for (int i = 0; i < 3; i++)
            {
                // The gain is copied out per pass. A lambda that read gains[i] would see the
                // shared loop variable, which is 3 after the loop ends.
                float gain = gains[i];
                Toggle t = Example.Build.Toggle("Resolution" + i, menu.resolGroup.transform, menu.resolGroup);
                t.onValueChanged.AddListener(on => { if (on) menu.GraphicSetting(gain); });
                menu.resolSettings[i] = t;
            }
            menu.rtShadows = Example.Build.Toggle("RTShadowsToggle", menu.SettingsWindow);
            menu.showFPS = Example.Build.Toggle("ShowFPSToggle", menu.SettingsWindow);

            menu.weapons = new MainMenu.WeaponStruct[10];
            for (int i = 0; i < 10; i++)
            {
                Transform w = Example.Build.Ui("Weapon" + i, menu.weaponsContainer).transform;
                // The number is copied for the same reason, so WeaponButton4 calls
                // OnWeaponPress(4) and not OnWeaponPress(10).
                int num = i;
                Example.Build.Button("WeaponButton" + i, w, () => menu.OnWeaponPress(num));
                Transform tint = Example.Build.Ui("BuyTint", w).transform;
                // The price text is a child of the "BUY" caption, which sits under the buy tint,
                // so hiding the tint hides both.
                Text caption = Example.Build.Text("Caption", tint, "BUY");
                Example.Build.Text("Price", caption.transform);
                menu.weapons[i] = new MainMenu.WeaponStruct
                {
                    Img = Example.Build.Image("Img", w),
                    texEn = Example.Build.Sprite("weapon" + i + "_en"),
                    texDis = Example.Build.Sprite("weapon" + i + "_dis"),
                    Selector = Example.Build.Image("Selector", w),
                    buyTint = tint,
                    weaponModel = Example.Build.Obj("WeaponModel" + i, null).transform,
                };
            }

            GameObject logo = Example.Build.Ui("Logo", canvas, typeof(Image));
            // The logo's image starts disabled, with logoAnim on the same object.
            logo.GetComponent<Image>().enabled = false;
            menu.logo = logo.GetComponent<Image>();
            var anim = logo.AddComponent<logoAnim>();
            anim.menuMusic = Example.Build.Clip("menuMusic", 60f);
            // The scale rises from 0, overshoots to 1.2 at 0.7 and settles at 1. loopCurve then
            // holds at 1.
            anim.curve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.7f, 1.2f), new Keyframe(1f, 1f));
            anim.loopCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f));

            menu.totalFrags = Example.Build.Text("TotalFrags", canvas);
            menu.totalFunds = Example.Build.Text("TotalFunds", canvas);
            menu.Version = Example.Build.Text("Version", canvas, "1004");
            menu.fps = Example.Build.Text("FPS", canvas);
            menu.autoResolutionStatus = Example.Build.Text("AutoResolutionStatus", canvas);
            menu.godClip = Example.Build.Clip("godClip");

            // The sector panels, one per map, under the map chooser.
            var chooser = Example.Build.Ui("LevelChoose", menu.levelsContainer).AddComponent<LevelChoose>();
            chooser.maps = new Transform[MenuMaps.Length];
            // All three panels share this one hidden loading screen.
            Transform loading = Hidden("LoadingScreen", canvas);
            for (int m = 0; m < MenuMaps.Length; m++)
            {
                GameObject panel = Example.Build.Ui(MenuMaps[m], chooser.transform);
                var level = panel.AddComponent<LevelStart>();
                level.mapName = MenuMaps[m];
                level.loadingScreen = loading;
                level.mapsButtons = new Button[3];
                for (int s = 0; s < 3; s++)
                {
                    // The sector number is copied per pass so that each button starts its own
                    // sector. Buttons are named like "map2_sector1", the names Host.Click finds,
                    // and they start non-interactable.
                    int sector = s;
                    Button b = Example.Build.Button(MenuMaps[m] + "_sector" + s, panel.transform, () => level.StartLocation(sector));
                    b.interactable = false;
                    level.mapsButtons[s] = b;
                }
                chooser.maps[m] = panel.transform;
            }

            // The multiplayer room list, opened by JoinButton; OpenLevelsContainer leads back.
            var rooms = Example.Build.Ui("RoomListing", menu.joinList).AddComponent<RoomListing>();
            rooms.Content = Example.Build.Ui("Content", rooms.transform).transform;
            rooms.itemPrefab = (RectTransform)Example.Build.Prefab("RoomRow", go =>
            {
                // Prefab builds the row with Obj, so the RectTransform must be added here. The
                // cast to RectTransform after Prefab returns depends on it.
                go.AddComponent<RectTransform>();
                go.AddComponent<Image>();
                go.AddComponent<Button>();
                Example.Build.Text("Text", go.transform);
            }).transform;
            Example.Build.Button("JoinRandomButton", menu.joinList, rooms.JoinRandom);
            // levelsContainer is hidden before JoinPressed runs, so the LevelStart panels under it
            // are inactive while the list connects.
            menu.joinBtn.GetComponent<Button>().onClick.AddListener(() =>
            {
                menu.levelsContainer.gameObject.SetActive(false);
                menu.joinList.gameObject.SetActive(true);
                rooms.JoinPressed();
            });

            Example.Build.Obj("Purchaser", null, typeof(Purchaser));
            Example.Build.Text("BlinkText", canvas, "Tap to start").gameObject.AddComponent<BlinkText>();
            Example.Build.Obj("FPSCounter", null, typeof(fpsCounter));
            GameObject links = Example.Build.Ui("Links", canvas, typeof(TextPic));
            // The two links are "weapons" and "levels". Host's click command passes such a name to
            // ClickHref.
            links.GetComponent<TextPic>().text = "<a href=weapons>Weapons</a>  <a href=levels>Levels</a>";
            links.AddComponent<testHref>();
        }

        /// <summary>
        /// The object is created and then deactivated. GameObject.Find does not return inactive
        /// objects, so Host commands cannot reach it or anything built under it until something
        /// turns it on.
        /// </summary>
        static Transform Hidden(string name, Transform parent)
        {
            GameObject go = Example.Build.Ui(name, parent);
            go.SetActive(false);
            return go.transform;
        }
    }
}
