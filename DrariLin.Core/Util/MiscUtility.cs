/*
 * Helpers for Web Forms list controls and small data tweaks. They turn an enum into value/name
 * pairs, fill drop-down lists with integer ranges, select or remove items by value, build indent
 * strings and swap the first two columns of two table rows.
 */
using System;
using System.Collections;
using System.Data;
using System.Security.Cryptography;
using System.Web;
using System.Web.UI.WebControls;

namespace DrariLin.Core.Util
{
    public class MiscUtility
    {        
        public static Hashtable GetEnumForBind(Type enumeration)
        {
            string[] names = Enum.GetNames(enumeration);
            var values = Enum.GetValues(enumeration);
            var ht = new Hashtable();

            // Enum.GetNames and Enum.GetValues are both ordered by underlying value, so index i
            // pairs a name with its value. Two names sharing one value make Add throw on the
            // duplicate key.
            for (var i = 0; i < names.Length; i++)
            {
                ht.Add(Convert.ToInt32(values.GetValue(i)).ToString(), names[i]);
            }
            return ht;
        }

        public static void FillIndexDropDownList(DropDownList dropIndex, int max, int? selected)
        {
            dropIndex.Items.Clear();
            // The range is 0 through max + 1 inclusive, so max 3 yields items 0 to 4, and a null
            // selected matches no item.
            for (int i = 0; i <= max + 1; i++)
            {
                var item = new ListItem(i.ToString(), i.ToString());
                item.Selected = (i == selected);
                dropIndex.Items.Add(item);
            }
        }

        public static void FillIndexDropDownList(DropDownList drop, int count)
        {
            drop.Items.Clear();
            for (int i = 0; i < count; i++)
            {
                var item = new ListItem(i.ToString(), i.ToString());
                drop.Items.Add(item);
            }
        }

        public static void FillIndexDropDownList(DropDownList dropIndex, int min, int max, int selected)
        {
            dropIndex.Items.Clear();
            // Fills min through max inclusive, and a min greater than max leaves the list empty.
            for (int i = min; i <= max; i++)
            {
                var item = new ListItem(i.ToString(), i.ToString());
                item.Selected = (i == selected);
                dropIndex.Items.Add(item);
            }
        }

        public static void SetSelectedListCollection(ListItemCollection lstItems, string selectedValue)
        {
            var found = lstItems.FindByValue(selectedValue);
            // Other items keep their Selected state, and an unknown value changes nothing.
            if (found != null) found.Selected = true;
        }

        public static void DeleteSelectedListCollection(ListItemCollection lstItems,string value)
        {
            var found = lstItems.FindByValue(value);
            if (found != null) lstItems.Remove(found);
        }
        public static string StringIndent(int level)
        {
            string indentstr = string.Empty;
            for (int i = 0; i < level; i++)
                indentstr += HttpUtility.HtmlDecode(".&#160;&#160;&#160;&#160;&#160;&#160;&#160;&#160;");
            return indentstr;
        }

        public static void Exchangevalue(DataTable dt, int from, int to)
        {
            // Only columns 0 and 1 are swapped between the two rows, and other columns stay put.
            object row = dt.Rows[from][0];
            dt.Rows[from][0] = dt.Rows[to][0];
            dt.Rows[to][0] = row; 
            row = dt.Rows[from][1];
            dt.Rows[from][1] = dt.Rows[to][1];
            dt.Rows[to][1] = row; 
        }
    }
}
