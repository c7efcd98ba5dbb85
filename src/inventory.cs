/*
 * Keeps the player's items in one static list. Program fills it from the save file and the
 * adventure's item columns, and saveGame writes it back.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Save_Telvovia___Textadventure_v6
{
    class inventory
    {
        //Create stringlist for items
        public static List<string> items = new List<string>() { };

        /// <summary>
        /// Joins the items with a space after each and returns null when there are none.
        /// </summary>
        public static string List()
        {
            string items_in_inv = null;
            foreach(var item in items.GetRange(0, items.Count))
            {
                items_in_inv = items_in_inv + item + " ";
            }
            return items_in_inv;
        }

        /// <summary>
        /// Builds a sentence from the config texts. With the defaults, items a, b and c give "Du
        /// hast a, b und c!", one item gives "Du hast a!", and none gives invEmpt. It also clears
        /// the console.
        /// </summary>
        public static string See()
        {
            Console.Clear();

            string list_of_items = Config.invStart + " ";
            if (items.Count > 1)
            {
                //See all items exept the last two in count
                foreach (var item in items.GetRange(0, items.Count - 2))
                {
                    list_of_items = list_of_items + item + ", ";
                }
                //second last in count
                list_of_items = list_of_items + items.ElementAt(items.Count - 2) + " " + Config.invSep + " ";
                //last one
                list_of_items = list_of_items + items.Last() + "!";
            }else if(items.Count == 1)
            {
                list_of_items = list_of_items + items.First() + "!";
            }
            else
            {
                list_of_items = Config.invEmpt;
            }
            return list_of_items;
        }

        public static bool Contains(string item)
        {
            if (items.Contains(item))
            {
                return true;
            }
            return false;
        }
        public static void Clear()
        {
            items.RemoveRange(0, items.Count);
        }

        /// <summary>
        /// Duplicates are accepted here; Program checks Contains before adding from column 13.
        /// </summary>
        public static void Add(string add)
        {
            items.Add(add);
        }

        /// <summary>
        /// Only the first matching entry is removed, and a missing item changes nothing.
        /// </summary>
        public static void Remove(string remove)
        {
            items.Remove(remove);
        }
    }
}
