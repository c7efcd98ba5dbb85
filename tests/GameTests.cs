/*
 * End-to-end tests that run the built text adventure in a pseudo-terminal and drive it key by key,
 * checking screens, config.txt and the save file. Each test creates a Game, whose constructor
 * copies the build into a fresh temporary folder, writes or deletes config.txt, and starts the
 * process. Begin answers the three start prompts. Key, Keys and Quit send input, and each Key
 * waits until the expected text appears and the typing has stopped. A background reader thread
 * fills a shared buffer that Screen reads from the last key's mark, so Key sets that mark under
 * the same lock that guards appends.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Save_Telvovia___Textadventure_v6.Tests
{
    public class GameTests
    {
        /// <summary>
        /// Sets writeSpeed 0 so text appears without a typing delay, while the remaining words
        /// match the ones tests assert, such as "Du hast ... und ..." in the inventory sentence.
        /// </summary>
        const string Fast = "writeSpeed: 0\ninvStart: Du hast\ninvSep: und\ninvEmpt: Du hast keine Sachen in deinem Rucksack!\n"
            + "invOut: Weiter mit einer Taste\nsaveName: textadventure.sav\nexitMsg: Speichern?\n";
        const string Market = "Du stehst auf dem Marktplatz von Eichenau.";

        [Fact]
        public void NewGameOnStandardPathsWritesDefaultsAndStartsAtWay1()
        {
            using var game = new Game(config: null);
            game.Begin(typed: false);
            // a key while the text is typed shows the rest at once, and does nothing else
            var typing = Stopwatch.StartNew();
            // With typed false, Begin returned as soon as the welcome text appeared, so this key
            // lands while the text is still being typed at writeSpeed 50.
            var screen = game.Key("x", "Druecke eine beliebige Taste, um zu beginnen.");
            Assert.True(typing.Elapsed < TimeSpan.FromSeconds(3), "typed on at writeSpeed");
            Assert.DoesNotContain(Market, screen);
            var config = game.Saved("config.txt");
            Assert.StartsWith("writeSpeed: 50\ninvStart: Du hast\ninvSep: und\n", config);
            Assert.Contains("saveName: textadventure.sav", config);
            // The save file exists after a new game starts but is still empty.
            Assert.Equal("", game.Saved());
        }

        [Fact]
        public void KeysLeadToTheirWaysAndOtherKeysToColumn15()
        {
            using var game = new Game();
            game.Begin();
            game.Key("x", Market);
            game.Key("1", "In der Schmiede.");
            game.Key("2", "In der Schmiede.");
            game.Key("1", Market);
            game.Key("2", "Im Wald.");
            game.Key("2", Market);
            game.Key("3", "Vor dem Turm des Schattenfuersten.");
            game.Key("1", Market);
            // A key with no way listed for this place leaves the player on the market square.
            game.Key("z", Market);
            game.Key("4", "Am Brunnen.");
            game.Key("2", "Am Brunnen.");
        }

        [Fact]
        public void ItemsAndConditionsShowOnTheInventoryScreen()
        {
            using var game = new Game();
            game.Begin();
            game.Key("x", Market);
            game.Key("3", "Ein dunkles Siegel verschliesst das Tor.");
            // Passing "" as expected text still waits for some output, because Expect needs a
            // non-empty screen.
            game.Keys("1", "1", "1", "4", "1", "2");
            Assert.Contains("Du hast Schwert, Goldmuenze und Kraeuter! \n\nWeiter mit einer Taste", game.Key("i", "Weiter"));
            game.Key("x", "Im Wald.");
            game.Key("1", "Sie reicht dir ein Amulett");
            game.Key("i", "Du hast Schwert, Kraeuter und Amulett!");
            game.Keys("x", "1", "2");
            game.Key("3", "Das Amulett leuchtet auf");
            game.Key("1", "Telvovia ist gerettet!");
            // After the win the save holds only "9", with no item lines, which is why the
            // inventory that follows is empty.
            Assert.Equal("9", game.Saved().Trim());
            game.Key("i", "Du hast keine Sachen in deinem Rucksack!");
        }

        [Fact]
        public void QuitSavesOnlyWithYAndAGameResumesThere()
        {
            using var game = new Game();
            game.Begin();
            game.Keys("x", "1");
            // The doubled backslash matches a literal backslash followed by n, as shown after
            // exitMsg.
            game.Key("q", "Speichern? y\\n");
            game.Quit("y");
            // The save lists the way number first and then one item per line.
            Assert.Equal("2\nSchwert\n", game.Saved());

            game.Restart();
            // Answering "y" to the gamefolder question resumes at the saved way 2 instead of
            // showing the welcome text.
            game.Begin(folder: "y", expect: "In der Schmiede.");
            Assert.StartsWith("Du hast Schwert! \n", game.Key("i", "Weiter"));
            game.Keys("x", "1");
            game.Key("q", "Speichern?");
            game.Quit("n");
            // Quitting with "n" leaves the earlier save unchanged.
            Assert.Equal("2\nSchwert\n", game.Saved());
        }

        [Fact]
        public void ConfigWordsAreShownAndUsedAsWrittenInUtf8()
        {
            // The umlauts in these words check that config.txt is read and shown as UTF-8.
            using var game = new Game("writeSpeed: 0\ninvStart: Ich trage\ninvSep: sowie\ninvEmpt: Nichts!\n"
                + "invOut: Zurück mit einer Taste\nsaveName: spiel.sav\nexitMsg: Wirklich aufhören?\n");
            game.Begin();
            game.Keys("x", "1", "1", "4");
            Assert.Contains("Ich trage Schwert sowie Goldmuenze! \n\nZurück mit einer Taste", game.Key("i", "Taste"));
            game.Key("x", "Am Brunnen.");
            game.Key("q", "Wirklich aufhören? y\\n");
            game.Quit("y");
            Assert.Equal("3\nSchwert\nGoldmuenze\n", game.Saved("spiel.sav"));
        }

        [Fact]
        public void ManualPlaysPresetCsv()
        {
            using var game = new Game();
            // Typing "manual" as the adventure's path opens the instruction manual instead of a
            // game.
            var screen = game.Begin(first: "manual\r", expect: "Instruction manual: write your own adventure");
            // Screen(0) reads the whole output since start, because the mention of preset.csv can
            // scroll before the current mark.
            Assert.Contains("preset.csv", game.Screen(0));
            Assert.Contains("1: Text", screen);
        }

        [Fact]
        public void OrConditionLeadsOnWithAnyOneItem()
        {
            using var game = new Game();
            game.Begin();
            game.Keys("x", "2");
            game.Key("1", "Die Kraeuterfrau mustert dich misstrauisch");
            game.Keys("1", "2", "4", "1", "2");
            game.Key("1", "Sie reicht dir ein Amulett");
        }

        [Fact]
        public void InventorySentenceHasNoDoublesAndEmptyIsInvEmptAlone()
        {
            using var game = new Game();
            game.Begin();
            game.Key("x", Market);
            Assert.StartsWith("Du hast keine Sachen in deinem Rucksack! \n", game.Key("i", "Weiter"));
            game.Keys("x", "1");
            // Opening the inventory, leaving it and pressing an unused key must not add a second
            // Schwert.
            game.Keys("i", "x", "z");
            Assert.StartsWith("Du hast Schwert! \n", game.Key("i", "Weiter"));
        }

        [Fact]
        public void TwoBackslashesPrintOne()
        {
            // In C# source the cell holds C:\\\\neu\\nEnde, so the file holds two backslashes,
            // then backslash-n.
            using var game = new Game(csv: "Way Number;1;2;3;4;5;6;7;8;9;10;11;12;13;14;15\n"
                + "1;Pfad: C:\\\\neu\\nEnde;;;;;1;1;1;1;none;none;none;none;none;none\n");
            var screen = game.Begin(first: "own.csv\r", expect: "Ende");
            // On screen the two backslashes become one and backslash-n becomes a line break:
            // "C:\neu", newline, "Ende".
            Assert.Contains("Pfad: C:\\neu\nEnde", screen);
        }

        /// <summary>
        /// The built game in a temporary folder, run under Mono in a terminal from script.
        /// </summary>
        sealed class Game : IDisposable
        {
            /// <summary>
            /// The folder of the built game comes from an assembly metadata entry named GameDir,
            /// and First throws if the entry is absent.
            /// </summary>
            static readonly string Built = typeof(Game).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
                .First(a => a.Key == "GameDir").Value!;
            /// <summary>
            /// Each Game gets its own temporary folder, so tests running in parallel don't share
            /// config or save files.
            /// </summary>
            readonly string dir = Directory.CreateTempSubdirectory("telvovia").FullName;
            readonly StringBuilder output = new StringBuilder();
            Process process = null!;
            /// <summary>
            /// The output offset where the last key was sent; Screen returns only text after it.
            /// </summary>
            int mark;

            public Game(string? config = Fast, string? csv = null)
            {
                // Copies every file and subfolder, keeping the relative layout.
                foreach (var file in Directory.GetFiles(Built, "*", SearchOption.AllDirectories))
                {
                    var copy = Path.Combine(dir, Path.GetRelativePath(Built, file));
                    Directory.CreateDirectory(Path.GetDirectoryName(copy)!);
                    File.Copy(file, copy);
                }
                // the build folder may hold a config.txt from a game started there
                if (config == null) File.Delete(SaveFile("config.txt"));
                else File.WriteAllText(SaveFile("config.txt"), config);
                if (csv != null) File.WriteAllText(Path.Combine(dir, "own.csv"), csv);
                Restart();
            }

            /// <summary>
            /// config.txt and the save file both live in the textadventure subfolder of the game
            /// folder.
            /// </summary>
            string SaveFile(string name) => Path.Combine(dir, "textadventure", name);

            /// <summary>
            /// Carriage returns are stripped so assertions can use plain \n.
            /// </summary>
            public string Saved(string name = "textadventure.sav") => File.ReadAllText(SaveFile(name)).Replace("\r", "");

            public void Restart()
            {
                // script gives the game a real terminal, which it needs for its console queries;
                // -q quiet, -f flush, -e child's exit code, -c command, with /dev/null as the
                // typescript file.
                var start = new ProcessStartInfo("script") { WorkingDirectory = dir, RedirectStandardInput = true, RedirectStandardOutput = true };
                foreach (var arg in new[] { "-qfec", "stty cols 100 rows 40; MONO_IOMAP=all mono SaveTelvovia.exe", "/dev/null" })
                    start.ArgumentList.Add(arg);
                start.Environment["TERM"] = "xterm";
                start.Environment["LANG"] = "C.UTF-8";
                // A restart starts reading from zero so the new process's screens are not mixed
                // with the old one's.
                lock (output) { output.Clear(); mark = 0; }
                process = Process.Start(start)!;
                var running = process;
                // The reader is given this process, not the field, so an old reader keeps reading
                // its own ended process.
                new Thread(() => Read(running)) { IsBackground = true }.Start();
                // Waits for the game's first prompt before any key is sent.
                Expect("take the standard path.");
            }

            void Read(Process running)
            {
                var buffer = new char[4096];
                int count;
                // Read returns 0 only at end of stream, when the process ends.
                while ((count = running.StandardOutput.Read(buffer, 0, buffer.Length)) > 0)
                    lock (output)
                    {
                        output.Append(buffer, 0, count);
                        // answer Mono's cursor position query as a terminal does
                        if (new string(buffer, 0, count).Contains("\u001b[6n")) Send("\u001b[1;1R");
                    }
            }

            void Send(string keys)
            {
                process.StandardInput.Write(keys);
                process.StandardInput.Flush();
            }

            /// <summary>Enter the adventure's path, the gamefolder answer and the standard save path.</summary>
            public string Begin(string first = "\r", string folder = "n", string expect = "Willkommen in Telvovia!", bool typed = true)
            {
                // first is the adventure's path; "\r" takes the standard one.
                Key(first, "Do you have a gamefolder?");
                Key(folder, "Press");
                return Key("\r", expect, typed);
            }

            /// <summary>Sends keys, then waits until the screen shows expect and the typing ends.</summary>
            public string Key(string keys, string expect, bool typed = true)
            {
                // Setting mark and sending inside one lock keeps any reply to these keys after the
                // mark.
                lock (output) { mark = output.Length; Send(keys); }
                return Expect(expect, typed);
            }

            public void Keys(params string[] keys)
            {
                // Used for steps whose screens a test doesn't check.
                foreach (var key in keys) Key(key, "");
            }

            public void Quit(string key)
            {
                // mark is left alone here, since the game ends and no screen follows.
                lock (output) Send(key);
                Assert.True(process.WaitForExit(10000), "the game did not end");
            }

            string Expect(string text, bool typed = true)
            {
                var until = DateTime.Now.AddSeconds(30);
                string screen;
                // An empty string is contained in any text, so the length check makes Expect wait
                // for at least some output.
                while ((screen = Screen()).Length == 0 || !screen.Contains(text))
                {
                    if (DateTime.Now > until) throw new TimeoutException("no \"" + text + "\" on the screen:\n" + Screen(0));
                    Thread.Sleep(20);
                }
                // Polls every 200 ms until two reads of the buffer length agree, treating a pause
                // of that length as the end of typing; with typed false this step is skipped.
                for (var length = -1; typed && length != Length(); Thread.Sleep(200))
                    length = Length();
                return Screen();
            }

            int Length()
            {
                lock (output) return output.Length;
            }

            /// <summary>What was written since the last key (or since from), without escapes.</summary>
            public string Screen(int? from = null)
            {
                lock (output)
                {
                    var start = from ?? mark;
                    // Removes CSI sequences such as ESC[2J, the ESC= and ESC> keypad modes, and
                    // carriage returns.
                    return Regex.Replace(output.ToString(start, output.Length - start), "\u001b(\\[[0-9;?]*[A-Za-z]|[=>])|\r", "");
                }
            }

            public void Dispose()
            {
                // Kills the whole tree, both script and mono, before the folder is deleted.
                if (!process.HasExited) process.Kill(true);
                Directory.Delete(dir, true);
            }
        }
    }
}
