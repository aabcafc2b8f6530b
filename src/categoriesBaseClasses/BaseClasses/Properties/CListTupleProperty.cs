/*
 * Property holding a list of (room id, room id, air-exchange value) tuples, serialized as
 * &quot;-delimited tokens T1=, T2= and T3=. Before serializing, tuples that name a room no longer
 * among the linked object's placements are removed from the stored list itself. Parsing rebuilds
 * the list token by token.
 */
using telrara.Buses;
using telrara.Common;
using telrara.Objects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace categories.BaseClasses.Properties
{
    /// <summary>
    /// Свойство, содержащее в себе список кортежей "помещение - помещение - коэффициент воздухообмена"
    /// </summary>
    public class CListTupleProperty : CProperty<List<Tuple<string, string, double>>>
    {
        public CListTupleProperty()
        {
        }

        public CListTupleProperty(string name, IObject linkedObject, string fieldName) : base(name, linkedObject, fieldName)
        {
        }

        private int PlacesCompare(IPlacement x, IPlacement y)
        {
            return x.getId().CompareTo(y.getId());
        }

        private void Cleanup()
        {
            if (_value == null)
                return;

            List<IPlacement> room1Items = _linkedObject.getChildsCast<IPlacement>() as List<IPlacement>;
            room1Items.Sort(PlacesCompare);

            List<string> placesIDs = new();
            foreach(var room1Item in room1Items) 
                placesIDs.Add(room1Item.getId());

            // Iterates backward so that RemoveAt does not shift entries still to be visited; a
            // tuple is dropped if either of its ids is missing.
            for (int i = _value.Count - 1; i >= 0; i--)
                if (!placesIDs.Contains(_value[i].Item1) || !placesIDs.Contains(_value[i].Item2))
                    _value.RemoveAt(i);
        }

        public override string ToString()
        {
            synchronizeField();
            Cleanup();

            var sb = new StringBuilder();
            var source = _value;
            if (source == null)
            {
                return string.Empty;
            }

            for (int i = 0; i < source.Count; i++)
            {
                var tuple = source[i];
                // Example: ("r1", "r2", 1.5) is written as
                // &quot;T1=r1&quot;&quot;T2=r2&quot;&quot;T3=1.5&quot;, with the number formatted
                // in the current culture.
                sb.Append("&quot;T1=" + tuple.Item1
                    + "&quot;&quot;T2=" + tuple.Item2
                    + "&quot;&quot;T3=" + tuple.Item3.ToString() + "&quot;");
            }
            return sb.ToString();
        }

        public override bool parse(string str)
        {
            List<Tuple<string, string, double>> values = new();
            if (!string.IsNullOrEmpty(str))
            {
                // Splitting on &quot; with empty entries removed turns that example back into the
                // tokens T1=r1, T2=r2 and T3=1.5.
                string[] inputs = str.Split(new string[] { "&quot;" }, StringSplitOptions.RemoveEmptyEntries);

                var t1 = "";
                var t2 = "";
                
                foreach (string s in inputs) // Формат: T1=строка, T2=строка, T3=число
                {
                    if (s.Substring(0, 3) == "T1=")
                    {
                        t1 = s.Substring(3);
                    }
                    else if (s.Substring(0, 3) == "T2=")
                    {
                        t2 = s.Substring(3);
                    }
                    else if (s.Substring(0, 3) == "T3=")
                    {
                        // A T3 token closes a tuple: it is added only if the number parses, and
                        // the pending ids are reset either way, so a T1 or T2 with no following T3
                        // is discarded.
                        var temp = s.Substring(3);
                        double airExchange;
                        if (!string.IsNullOrWhiteSpace(temp))
                            if (CCommonFunctions.TryStrToDouble(temp, out airExchange))
                                values.Add(new(t1, t2, airExchange));
                        t1 = "";
                        t2 = "";
                    }
                }
            }
            // A null or empty string sets an empty list; the return value is whatever setValue
            // reports.
            return setValue(values);
        }
    }
}
