/*
 * Loads the game's text settings into static fields, first writing a default config.txt under
 * global.savePath when none is found. Each line is split into a key and a value at a colon
 * followed by whitespace. A switch then copies known keys into the matching field and skips
 * unknown ones. global.savePath has to be set before import is called. Program reads saveName,
 * writeSpeed and exitMsg from here, and inventory builds its sentences from the three inv fields.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Save_Telvovia___Textadventure_v6
{
    public class Config
    {
        public static int writeSpeed;
        public static string invStart;
        public static string invSep;
        public static string invEmpt;
        public static string invOut;
        public static string saveName;
        public static string exitMsg;
        public static void import()
        {
            // '/' works on Windows too; under Mono, File.Exists and Directory.CreateDirectory
            // don't map '\\' even with MONO_IOMAP=all.
            if (!File.Exists(global.savePath + "textadventure/config.txt"))
            {
                // The folder is created before the file is written, since AppendText cannot create
                // missing directories; the defaults below are written only when no config exists
                // yet.
                Directory.CreateDirectory(global.savePath + "textadventure/");
                StreamWriter save = File.AppendText(global.savePath + "textadventure\\config.txt");
                save.WriteLine("writeSpeed: 50");
                save.WriteLine("invStart: Du hast");
                save.WriteLine("invSep: und");
                save.WriteLine("invEmpt: Du hast keine Sachen in deinem Rucksack!");
                save.WriteLine("invOut: Drücke \"Enter\" um dein Inventar zu verlassen!");
                save.WriteLine("saveName: textadventure.sav");
                save.WriteLine("exitMsg: Möchtest du deinen Spielstand speichern?");
                save.Close();
            }
            StreamReader style = new StreamReader(global.savePath + "textadventure\\config.txt", Encoding.UTF8);

            //read the file and save as string text
            string text = style.ReadToEnd();
            style.Close();

            //if string contains \n change to
            text = text.Replace('\n', '\r');

            //split the string by \r into a list of lines
            string[] lines = text.Split(new char[] { '\r' }, StringSplitOptions.RemoveEmptyEntries);

            // A \r\n ending becomes two \r characters, and dropping empty entries removes the gap
            // between them as well as any blank line.
            int number_of_lines = lines.Length;
            // The first line fixes the column count: the default first line "writeSpeed: 50" gives
            // 2, so each row keeps only its key and the text before any later colon-plus-space.
            int number_of_columns = Regex.Split(lines[0], ":\\s").Length;

            string[,] style_data = new string[number_of_lines, number_of_columns];

            for (int line = 0; line < number_of_lines; line++)
            {
                string[] cut_string = Regex.Split(lines[line], ":\\s");
                for (int column = 0; column < number_of_columns; column++)
                {
                    style_data[line, column] = cut_string[column];
                }
            }

            for (int line = 0; line < number_of_lines; line++)
            {
                switch (style_data[line, 0])
                {
                    case ("writeSpeed"):
                        // int.Parse throws on a non-numeric value, so writeSpeed has to be a whole
                        // number; Text.WriteSlow uses it as milliseconds per character.
                        Config.writeSpeed = int.Parse(style_data[line, 1]);
                        break;
                    case ("invStart"):
                        Config.invStart = style_data[line, 1];
                        break;
                    case ("invSep"):
                        Config.invSep = style_data[line, 1];
                        break;
                    case ("invEmpt"):
                        Config.invEmpt = style_data[line, 1];
                        break;
                    case ("invOut"):
                        Config.invOut = style_data[line, 1];
                        break;
                    case ("saveName"):
                        Config.saveName = style_data[line, 1];
                        break;
                    case ("exitMsg"):
                        Config.exitMsg = style_data[line, 1];
                        break;
                }
            }
        }
    }
}
