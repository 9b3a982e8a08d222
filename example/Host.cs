// The host's part of the game: registers the scenes and prefabs, loads scene 0, runs frames and
// turns typed command lines into the input a player would give.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace Example
{
    public static class Host
    {
        public static readonly string[] Maps = { "map_tutor", "map1", "map2", "map3", "map_survive" };
        static readonly Dictionary<int, Touch> touches = new Dictionary<int, Touch>();
        static bool registered;

        /// Registers the scenes (scene 0 is the main menu) and the prefabs PhotonNetwork.Instantiate asks for.
        public static void Setup()
        {
            if (registered) return;
            registered = true;
            SceneManager.RegisterScene("mainmenu_mob", MenuScene.Build);
            foreach (string map in Maps)
            {
                string m = map;
                SceneManager.RegisterScene(m, () => LevelScene.Build(m));
            }
            foreach (string faction in new[] { "S", "M", "F" })
                Resources.Register("Mult_MainPlayerLocal_" + faction, PlayerPrefab.Build("Mult_MainPlayerLocal_" + faction));
            foreach (string zombie in new[] { "ZMan_mult_mob", "ZFat_mult_mob", "ZSoldier_mult_mob", "ZWoman_mult_mob" })
                Resources.Register(zombie, ZombiePrefab.Build(zombie));
        }

        /// Loads scene 0 as the player does at launch and runs its first frame.
        public static void Start()
        {
            Setup();
            Application.quitRequested = false;
            SceneManager.LoadScene(0);
            Engine.Step();
            Engine.Step();
        }

        /// Runs one typed command; false for quit, typed or requested by the game (a wait ends with that frame).
        public static bool Execute(string line)
        {
            string[] p = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (p.Length == 0) return true;
            switch (p[0])
            {
                case "quit":
                    return false;
                case "wait":
                    Engine.Run(Float(p[1]));
                    break;
                case "send":
                    Send(p[1], p[2], p.Length > 3 ? string.Join(" ", p.Skip(3)) : null);
                    break;
                case "click":
                    Click(p[1], p.Length > 2 ? p[2] : null);
                    break;
                case "room":
                    AddRoom(p[1], p[2], int.Parse(p[3]), p.Length > 4 ? int.Parse(p[4]) : 1, p.Length > 5 ? int.Parse(p[5]) : 4);
                    break;
                case "key":
                    KeyCode key;
                    bool down = p[2] == "down";
                    if (Enum.TryParse(p[1], out key)) Input.SetKey(key, down);
                    else Input.SetButton(p[1], down);
                    break;
                case "axis":
                    Input.SetAxis(string.Join(" ", p.Skip(1).Take(p.Length - 2)), Float(p[p.Length - 1]));
                    break;
                case "touch":
                    SetTouch(int.Parse(p[1]), (TouchPhase)Enum.Parse(typeof(TouchPhase), p[2], true), Float(p[3]), Float(p[4]));
                    break;
                default:
                    Console.WriteLine("Unknown command: " + line);
                    break;
            }
            return !Application.quitRequested;
        }

        static float Float(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

        static GameObject Named(string name)
        {
            GameObject go = GameObject.Find(name);
            if (go == null) Console.WriteLine("No active object named " + name);
            return go;
        }

        /// As a UI event bound in a scene: calls the method on the object, the argument converted to its parameter type.
        public static void Send(string objectName, string method, string arg)
        {
            GameObject go = Named(objectName);
            if (go == null) return;
            foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
            {
                MethodInfo m = mb.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(x => x.Name == method && x.GetParameters().Length == (arg == null ? 0 : 1));
                if (m == null) continue;
                object value = arg == null ? null : Convert.ChangeType(arg, m.GetParameters()[0].ParameterType, CultureInfo.InvariantCulture);
                go.SendMessage(method, value);
                return;
            }
            Console.WriteLine("No method " + method + " on " + objectName);
        }

        /// Clicks a Button or taps a Toggle; with a number, the Nth active object of that name in the
        /// order they were made, which is the order a list shows its rows; with a link name, the link of a TextPic.
        public static void Click(string objectName, string arg)
        {
            GameObject go = Named(objectName);
            if (go == null) return;
            if (arg != null)
            {
                TextPic t = go.GetComponent<TextPic>();
                int n;
                if (t != null) { t.ClickHref(arg); return; }
                if (!int.TryParse(arg, out n)) return;
                go = UnityEngine.Object.FindObjectsOfType<GameObject>().Where(g => g.name == objectName).ElementAtOrDefault(n - 1);
                if (go == null) return;
            }
            Button b = go.GetComponent<Button>();
            if (b != null) b.Click();
            Toggle toggle = go.GetComponent<Toggle>();
            if (toggle != null) toggle.Click();
        }

        /// Another device's room on the server, with the custom properties LevelStart.CreateRoom sets.
        static void AddRoom(string name, string map, int sector, int players, int maxPlayers)
        {
            PhotonServer.AddRoom(name, players, maxPlayers, new ExitGames.Client.Photon.Hashtable {
                { "rate", 10 }, { "mapName", map }, { "sectorID", sector }, { "playerName", "Player's room" } });
        }

        static void SetTouch(int id, TouchPhase phase, float x, float y)
        {
            var t = new Touch { fingerId = id, phase = phase, position = new Vector2(x, y) };
            touches.Remove(id);
            var all = touches.Values.ToList();
            all.Add(t);
            Input.SetTouches(all.ToArray());
            if (phase != TouchPhase.Ended && phase != TouchPhase.Canceled)
                touches[id] = new Touch { fingerId = id, phase = TouchPhase.Stationary, position = t.position };
        }
    }
}
