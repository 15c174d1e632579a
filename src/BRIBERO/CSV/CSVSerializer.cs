/*
 * Fills a list with one new T per non-empty line of a text asset, assigning comma-separated values
 * to T's public fields by position.
 */
using UnityEngine;
using System.Collections.Generic;

using System.Reflection;
using System;
using System.Globalization;

namespace BRIBERO.CSV
{
    public class CSVSerializer<T> where T : new()
    {
        public void Load(TextAsset asset, List<T> container)
        {
            container.Clear();

            string text = asset.text;

            string[] rows = text.Split('\n');

            for (int r = 0; r < rows.Length; r++)
            {
                if (rows[r].Length > 0)
                {
                    T o = new T();
                    Type type = o.GetType();
                    // Cells map to fields in the order GetFields returns them, which reflection
                    // does not guarantee to match declaration order.
                    FieldInfo[] fields = type.GetFields();

                    string[] cells = rows[r].Split(',');
                    for (int c = 0; c < fields.Length; c++)
                    {
                        // Rows with fewer cells leave the remaining fields at their defaults, and
                        // extra cells are ignored.
                        if (c < cells.Length)
                        {
                            // Cells are parsed as floats with invariant culture, so "1.5" reads as
                            // 1.5; a field that is not a float makes SetValue throw.
                            float value = float.Parse(cells[c], CultureInfo.InvariantCulture.NumberFormat);
                            fields[c].SetValue(o, value);
                        }
                    }

                    container.Add(o);
                }
            }
        }
    }
}
