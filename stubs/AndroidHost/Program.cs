// The launcher's command loop: starts the app (MainApplication, and MainActivity unless --background),
// then reads a person's commands from standard input on the main thread and prints the screen after each.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using AltBeaconOrg.BoundBeacon;
using Android.App;

namespace AndroidHost
{
    public static class Program
    {
        const string Help = "commands: screen | tap <text> (a switch: tap toggle <its row text>) | taps <n> <text> (quickly) | type <field> <text> | back | pause | resume | beacon <uuid> <major> <minor> <rssi> | nobeacon | location <lat> <lon> | headset on|off | notifications | tap-notification <id> | js <json> | wait <ms> | quit";

        public static int Main(string[] args)
        {
            // --server <port>: the device's network takes the app's requests to the guide server on
            // that port of this machine, whatever address the configuration names.
            var server = Array.IndexOf(args, "--server");
            if (server >= 0)
                System.Net.Http.HttpClient.DefaultProxy = new System.Net.WebProxy("http://127.0.0.1:" + args[server + 1]);
            var host = Host.Start(args.Contains("--background"));
            if (host.Activity != null)
                Console.WriteLine($"(MainActivity started with theme {host.Activity.Resources.GetResourceEntryName(host.Activity.ThemeResId)})");
            var first = Screen.Show(host);
            Console.WriteLine(first);
            host.Settle();
            var settled = Screen.Show(host);
            if (settled != first)
                Console.WriteLine(settled);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0)
                    continue;
                var space = line.IndexOf(' ');
                var command = space < 0 ? line : line.Substring(0, space);
                var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
                var parts = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                var inv = CultureInfo.InvariantCulture;
                Console.WriteLine("> " + line);
                try
                {
                    switch (command)
                    {
                        case "quit":
                            return 0;
                        case "screen":
                            host.Settle();
                            break;
                        case "tap":
                            host.Do(() => { if (!Screen.Tap(rest)) Console.WriteLine($"(nothing on screen says \"{rest}\")"); });
                            break;
                        case "taps":
                            var what = rest.Substring(parts[0].Length).Trim();
                            // All n taps run in one pass on the main thread, with no time between
                            // them.
                            host.Do(() => { for (var i = int.Parse(parts[0], inv); i > 0; i--) if (!Screen.Tap(what)) Console.WriteLine($"(nothing on screen says \"{what}\")"); });
                            break;
                        case "type":
                            var split = rest.IndexOf(' ');
                            var field = split < 0 ? rest : rest.Substring(0, split);
                            var value = split < 0 ? "" : rest.Substring(split + 1);
                            host.Do(() => { if (!Screen.Type(field, value)) Console.WriteLine($"(no field \"{field}\")"); });
                            break;
                        case "back":
                            host.Back();
                            break;
                        case "pause":
                            host.Pause();
                            break;
                        case "resume":
                            host.Resume();
                            break;
                        case "beacon":
                            host.Do(() => BeaconsInRange.Put(parts[0], int.Parse(parts[1], inv), int.Parse(parts[2], inv), int.Parse(parts[3], inv)));
                            break;
                        case "nobeacon":
                            host.Do(BeaconsInRange.Clear);
                            break;
                        case "location":
                            host.Do(() => StandIn.DeviceState.SetLocation(double.Parse(parts[0], inv), double.Parse(parts[1], inv)));
                            break;
                        case "headset":
                            host.Do(() => StandIn.DeviceState.SetHeadset(parts[0] == "on"));
                            break;
                        case "notifications":
                            host.Settle();
                            break;
                        case "tap-notification":
                            host.Do(() => { if (!NotificationManager.Tap(int.Parse(parts[0], inv))) Console.WriteLine($"(no notification {parts[0]} in the tray)"); });
                            break;
                        case "js":
                            host.Do(() => { if (!Screen.Script(rest)) Console.WriteLine("(no web view on screen, or no callback of that name)"); });
                            break;
                        case "wait":
                            host.Wait(int.Parse(parts[0], inv));
                            break;
                        default:
                            Console.WriteLine(Help);
                            continue;
                    }
                }
                catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException || e is System.Text.Json.JsonException || e is KeyNotFoundException)
                {
                    Console.WriteLine($"({e.Message}) " + Help);
                }
                if (command == "notifications")
                    Console.WriteLine(Tray());
                Console.WriteLine(Screen.Show(host));
            }
            return 0;
        }

        /// <summary>The notification tray: id, tag, title and text of each entry.</summary>
        public static string Tray()
        {
            var tray = NotificationManager.ActiveNotifications;
            return tray.Count == 0
                ? "(the tray is empty)"
                : string.Join(Environment.NewLine, tray.Select(n => $"notification {n.Id} [{n.Tag}] \"{n.Notification.Title}\": {n.Notification.Text}"));
        }
    }
}
