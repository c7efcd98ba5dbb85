/*
 * Types a string one character at a time, pausing speed milliseconds after each, and turns
 * backslash escapes into output.
 */
using System;
using System.Threading;

namespace Save_Telvovia___Textadventure_v6
{
    class Text
    {
        public static void WriteSlow(string input, int speed)
        {
            char previous = '0';
            foreach (var character in input)
            {
                // A key press drops the delay to zero for the rest of the text and is consumed, so
                // it is not read later as a game choice.
                if (Console.KeyAvailable) {
                Console.ReadKey(true);
                    speed = 0;
                }

                // After a backslash, a second backslash prints one, n starts a new line, and any
                // other character is dropped; the lone backslash prints nothing.
                if (previous == '\\')
                {
                    switch (character)
                    {
                        case ('\\'):
                            Console.Write(character);
                            break;
                        case 'n':
                            Console.WriteLine();
                            break;
                    }
                    Thread.Sleep(TimeSpan.FromMilliseconds(speed));

                }
                else if (character != '\\')
                {
                    Console.Write(character);
                    Thread.Sleep(TimeSpan.FromMilliseconds(speed));
                }
                // After an escaped pair the next character starts afresh.
                previous = previous == '\\' ? '0' : character;
            }
        }
    }
}
