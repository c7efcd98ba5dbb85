/*
 * Runs the text adventure. It asks for an adventure CSV path, loads or creates a save under a
 * chosen folder, and reads the CSV into a table indexed by zero-based way number. It then loops
 * scene by scene until the player quits: each pass applies the current row's item conditions and
 * inventory changes, types the row's text with Text.WriteSlow and reads one key that picks the
 * next row. The current row lives in global.way and the items in inventory. saveGame writes both
 * so the gamefolder branch can restore them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;
using Diagnostics = System.Diagnostics;

namespace Save_Telvovia___Textadventure_v6
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine("To write Your own Adventure please use the Instruction manual by typing manual! \n\nIf you want to play a Textadventure: \nYou can open your inventory anytime by pressing \"i\" or exit and save by pressing \"q\" \n\nPlease enter Path (textadventure\\saveTelvovia.csv) or press \"enter\" to take the standard path.");
            string filePathName = Console.ReadLine();
            // An empty answer takes the default path; typing manual loads preset.csv, which then
            // goes through the same flow as any adventure file.
            if(filePathName == "")
            {
                filePathName = "textadventure\\saveTelvovia.csv";
            }else if (filePathName == "manual"){
                Console.WriteLine("preset.csv");
                filePathName = "preset.csv";
            }
            Console.WriteLine("Do you have a gamefolder? y\\n");
            // Keys other than y and n are read and ignored, so the loop only ends through one of
            // the two branches.
            while (true)
            {
                char gamefolder = Console.ReadKey(true).KeyChar;
                if (gamefolder == 'y')
                {
                    Diagnostics.Debug.WriteLine("Loading gamefolder");
                    Console.WriteLine("\n\nWhere is it located? Press \"enter\" to choose the standard Path (at the location of the .exe)");
                    // An empty answer leaves savePath empty, so the paths below become relative to
                    // the working directory.
                    global.savePath = Console.ReadLine();
                    Config.import();
                    using (var inputFile = new StreamReader(global.savePath + "textadventure\\" + Config.saveName))
                    {
                        string inputLine;
                        int lineCounter = 0;

                        // The save holds the zero-based way on its first line and one item per
                        // line after it, the layout saveGame writes.
                        while ((inputLine = inputFile.ReadLine()) != null)
                        {
                            if (lineCounter != 0) {
                                inventory.Add(inputLine);
                            }
                            else {
                                global.way = int.Parse(inputLine);
                            }
                            lineCounter++;
                        }

                        inputFile.Close();
                    }
                    break;
                }
                else if (gamefolder == 'n')
                {
                    Diagnostics.Debug.WriteLine("Creating gamefolder");
                    Console.WriteLine("\n\nWhere would you like to save your progress? Press enter to choose the standard Path.");
                    global.savePath = Console.ReadLine();
                    // Import runs before the save file is opened: it sets saveName and, when no
                    // config exists yet, creates the textadventure folder the writer needs.
                    Config.import();
                    // Opening and closing the writer leaves an empty save file, replacing any
                    // earlier one.
                    StreamWriter save = new StreamWriter(global.savePath + "textadventure\\" + Config.saveName);
                    save.Close();
                    break;
                }
            }

            //set titlefont & background white and text black
            Console.BackgroundColor = ConsoleColor.White;
            Console.ForegroundColor = ConsoleColor.Black;

            //init CSV specified rows and collumns amount
            string[,] adventure = new string[CsvRows(filePathName), CsvCols(filePathName)];

            //writing .csv into string array
            adventure = CsvToArray(filePathName);

            //set cursor position to top and clear all
            Console.SetCursorPosition(0, 0);
            Console.Clear();

            //actual single textadventure at 0
            global.lastOutput = adventure[global.way, 1] + "\n\n" + adventure[global.way, 2] + "\n" + adventure[global.way, 3] + "\n" + adventure[global.way, 4] + "\n" + adventure[global.way, 5];
            // slow is true after a move or a screen change and false after an unused key, so a
            // plain redraw is printed at once.
            bool slow = true;

            //while exit is false
            while (!global.exit)
            {
                //Start of loading actual textadventure
                int actualWriteSpeed;
                if (slow)
                {
                    actualWriteSpeed = Config.writeSpeed;
                }else
                {
                    Diagnostics.Debug.Print("not slow");
                    actualWriteSpeed = 0;
                }

                // Reset on each pass so the item list only shows on rows marked invSee.
                global.stringItemsInInv = null;
                Diagnostics.Debug.Print("Currently at: \n" + global.way);

                bool items_in_inv = true;
                // invSee is tested on the row before any conditional jump below, so the list comes
                // from the row the player arrived at.
                if (adventure[global.way, 10] == "invSee")
                {
                    Diagnostics.Debug.Print("Inventory ausgabe");
                    global.stringItemsInInv = inventory.See();
                }
                // Column 10 is split at " - ", so "key - lamp" gives key and lamp. With "and"
                // every name must be held, and the first missing one stops the search; when all
                // are held, way jumps to the 1-based number in column 11.
                if (adventure[global.way, 12] == "and")
                {
                    string pattern = "\\s-\\s";
                    String[] Parameter = Regex.Split(adventure[global.way, 10], pattern);
                    foreach (string t in Parameter)
                    {
                        Diagnostics.Debug.Print("At element " + t + " in inv");
                        if (!inventory.Contains(t))
                        {
                            Diagnostics.Debug.Print("Item " + t + " not in inv");
                            items_in_inv = false;
                            Diagnostics.Debug.Print("Stopped searching furher");
                            break;
                        }
                        else Diagnostics.Debug.Print("Item " + t + " in inv");
                    }
                    if (items_in_inv)
                    {
                        Diagnostics.Debug.Print("Items " + adventure[global.way, 10] + " in inv");
                        // Only one such jump happens per pass: the target's own condition is
                        // checked on a later pass, while its columns 13 and 14 and its text apply
                        // right away.
                        global.way = Convert.ToInt32(adventure[global.way, 11]) - 1;
                    }
                }else if (adventure[global.way, 12] == "or")
                {
                    // With "or" one held name is enough, so the flag starts false and the first
                    // match sets it.
                    items_in_inv = false;
                    string pattern = "\\s-\\s";
                    String[] Parameter = Regex.Split(adventure[global.way, 10], pattern);
                    foreach (string t in Parameter)
                    {
                        Diagnostics.Debug.Print("At element " + t + " in inv");
                        if (inventory.Contains(t))
                        {
                            Diagnostics.Debug.Print("Item " + t + " not in inv");
                            items_in_inv = true;
                            Diagnostics.Debug.Print("Stopped searching furher");
                            break;
                        }
                        else Diagnostics.Debug.Print("Item " + t + " in inv");
                    }
                    if (items_in_inv)
                    {
                        Diagnostics.Debug.Print("Items " + adventure[global.way, 10] + "in inv");
                        global.way = Convert.ToInt32(adventure[global.way, 11]) - 1;
                    }
                }

                // Column 13 names an item gained on entering this way; "none", empty, null or an
                // item already held add nothing.
                if (adventure[global.way, 13] != "none" && adventure[global.way, 13] != "" && adventure[global.way, 13] != null && !inventory.Contains(adventure[global.way, 13]))
                {
                    inventory.Add(adventure[global.way, 13]);
                    Diagnostics.Debug.Print("Item " + adventure[global.way, 13] + " was added to inv");
                }
                // Column 14 removes one named item, or with "all" empties the inventory and saves
                // at once, writing the current way with no items.
                if (adventure[global.way, 14] != "none" && adventure[global.way, 14] != "" && adventure[global.way, 14] != null && adventure[global.way, 14] != "all")
                {
                    inventory.Remove(adventure[global.way, 14]);
                    Diagnostics.Debug.Print("Item " + adventure[global.way, 14] + " was removed from inv");
                }else if (adventure[global.way, 14] == "all")
                {
                    inventory.Clear();
                    Diagnostics.Debug.Print("Inventory was cleared");
                    saveGame();
                }

                Diagnostics.Debug.Print("Way ausgabe of " + global.way);
                // The five text columns are joined without separators, so line breaks come from
                // literal backslash-n pairs in the CSV, which WriteSlow turns into newlines.
                global.lastOutput = adventure[global.way, 1] + adventure[global.way, 2] + adventure[global.way, 3] + adventure[global.way, 4] + adventure[global.way, 5] + "\n\n" + global.stringItemsInInv + "\n";
                Text.WriteSlow(global.lastOutput, actualWriteSpeed);

                // WriteSlow has already consumed any key used to skip the typing, so this waits
                // for a fresh choice.
                char input = Console.ReadKey(true).KeyChar;
                Console.Clear();

                // The key code minus 48 ('0') maps keys 1 to 4 onto columns 6 to 9; an empty target or
                // one equal to the current way is treated as no move, so the scene is redrawn without
                // slow typing.
                if ((input - 48 > 0 && input - 48 < 5) && adventure[global.way, input - 48 + 5] != "" && adventure[global.way, input - 48 + 5] != null && !(Convert.ToInt32(adventure[global.way, input - 48 + 5]) - 1 == global.way))
                {
                    Diagnostics.Debug.Print("input detected");
                    global.way = Convert.ToInt32(adventure[global.way, input - 48 + 5]) - 1;
                    slow = true;
                }
                else if (input == 'q')
                {
                    Console.WriteLine(Config.exitMsg + " y\\n");
                    // This loop runs once: any key ends the game, and only y saves first.
                    while (!global.exit)
                    {
                        input = Console.ReadKey(true).KeyChar;
                        if (input == 'y')
                        {
                            saveGame();
                        }
                        global.exit = true;

                    }
                    slow = true;
                }
                else if (input == 'i')
                {
                    // See clears the screen as well; the inventory stays up until a key is
                    // pressed, after which the scene is typed again.
                    Console.Clear();
                    Diagnostics.Debug.Print("Inventory ausgabe");
                    global.stringItemsInInv = inventory.See();
                    Text.WriteSlow(global.stringItemsInInv + " \n\n" + Config.invOut, actualWriteSpeed);
                    Console.ReadKey(true);
                    Console.Clear();
                    slow = true;
                }
                else if ((adventure[global.way, 15] != "none" && adventure[global.way, 15] != "" && adventure[global.way, 15] != null) && !(Convert.ToInt32(adventure[global.way, 15]) - 1 == global.way))
                {
                    global.way = Convert.ToInt32(adventure[global.way, 15]) - 1;
                    slow = true;
                }
                else
                {
                    // Nothing moved, so the same row is redrawn at once, and its condition and
                    // item columns are applied again.
                    slow = false;
                }
                Diagnostics.Debug.Print("After press at: \n" + global.way);
            }
        }

        private static void saveGame()
        {
            // The file is overwritten on every save: line one is the zero-based way, then one item
            // per line, matching what Main reads back in the gamefolder branch.
            StreamWriter save = new StreamWriter(global.savePath + "textadventure\\" + Config.saveName);
            save.WriteLine(global.way);
            foreach (var item in inventory.items.GetRange(0, inventory.items.Count))
            {
                save.WriteLine(item);
            }
            save.Close();
        }

        private static string[,] CsvToArray(string file)
        {
            // Rows are placed by their own way number in column 0, not by file order; the header
            // row "Way Number" and numbers below 1 are skipped.
            // Latin-1 reads umlauts saved as ANSI, and a plus sign as it stands.
            StreamReader loadtextadventure = new StreamReader(file, Encoding.GetEncoding("iso-8859-1"));
            string text = loadtextadventure.ReadToEnd();
            loadtextadventure.Close();

            //if string contains \n change to
            text = text.Replace('\n', '\r');

            //split the string by \r into a list of lines
            string[] lines = text.Split(new char[] { '\r' }, StringSplitOptions.RemoveEmptyEntries);

            int number_of_lines = lines.Length;
            // Fields are split on semicolons, and the first line fixes the column count; extra
            // fields on later lines are dropped.
            int number_of_columns = lines[0].Split(new char[]{';'}).Length;

            string[,] original_data = new string[number_of_lines, number_of_columns];

            for (int line = 0; line < number_of_lines; line++)
            {
                string[] fields = lines[line].Split(new char[] { ';' });
                for (int column = 0; column < number_of_columns; column++)
                {
                    original_data[line, column] = fields[column];
                }
            }

            //create readable array
            string[,] adventure = new string[number_of_lines, number_of_columns];

            // The table has one row per file line, header included, so each way number must be at
            // most the line count. With a header and ways 1 to 3, rows 0 to 2 are filled and row 3
            // stays null. A repeated way number lets the later line win.
            for (int line = 0; line < number_of_lines; line++)
            {
                for (int column = 0; column < number_of_columns; column++)
                {
                    if(original_data[line, 0] != "Way Number" &&  !(Convert.ToInt32(original_data[line, 0]) - 1 < 0)) adventure[Convert.ToInt32(original_data[line, 0]) - 1, column] = original_data[line, column];
                }
            }
            return adventure;
        }

        /// <summary>
        /// Counts non-empty lines with the same splitting CsvToArray uses.
        /// </summary>
        private static int CsvRows(string file)
        {
            //string to store the whole csv file
            string text = File.ReadAllText(file);

            //if string contains \n change to
            text = text.Replace('\n', '\r');

            //split the string by \r into a list of lines
            string[] lines = text.Split(new char[] { '\r' }, StringSplitOptions.RemoveEmptyEntries);
            return lines.Length;

        }
        private static int CsvCols(string file)
        {

            string text = File.ReadAllText(file);

            //if string contains \n change to
            text = text.Replace('\n', '\r');

            //split the string by \r into a list of lines
            string[] lines = text.Split(new char[] { '\r' }, StringSplitOptions.RemoveEmptyEntries);

            // The column count comes from the first line, split on semicolons as in CsvToArray.
            return lines[0].Split(new char[] { ';' }).Length;


        }
    }
}
