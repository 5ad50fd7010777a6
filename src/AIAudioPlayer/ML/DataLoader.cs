/*
 * Reads comma-separated lines into MLModel1.ModelInput rows by reflection: cell i of a line is
 * converted to the type of property Col{i} and assigned to it, using a property table that is
 * built once when the class is first used.
 */
using Microsoft.ML;
using Microsoft.ML.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using static Microsoft.ML.DataOperationsCatalog;
using static AIAudioPlayer.ML.MLModel1;

namespace AIAudioPlayer.ML
{
    /// <summary>
    /// load model input values from CSV
    /// </summary>
    public static class DataLoader
    {
        static readonly System.Reflection.PropertyInfo[] _props = GetProperties(typeof(MLModel1.ModelInput));
        /// <summary>
        /// Reads at most maxLineN lines (10 by default) and converts every one of them, so a header
        /// line would be parsed as data too; a 25-line file read with the default gives 10 rows.
        /// </summary>
        public static MLModel1.ModelInput[] LoadData(string filePath, int maxLineN = 10)
        {
            var data = new List<MLModel1.ModelInput>();

            using (var reader = new StreamReader(filePath))
            {
                string? line;
                var l = 0;
                while ((line = reader.ReadLine()) != null && l < maxLineN)
                {
                    var cells = line.Split(',');
                    var row = CreateModelInput(cells);

                    data.Add(row);
                    l++;
                }
            }

            return data.ToArray();
        }
        static System.Reflection.PropertyInfo[] GetProperties(Type type)
        {
            // Entry i of the table holds the property named Col{i}, for i from 0 to 250.
            return Enumerable.Range(0, 251).Select(i => type.GetProperty("Col" + i)).ToArray();
        }
        public static MLModel1.ModelInput CreateModelInput(string[] cells)
        {
            var row = new MLModel1.ModelInput();

            for (var i = 0; i < cells.Length; i++)
            {
                var prop = _props[i];
                // The target property's own type drives the conversion, so a cell that cannot be
                // parsed as that type throws here.
                object val = Convert.ChangeType(cells[i], prop.PropertyType);
                prop.SetValue(row, val);
            }
            return row;
        }

        /// <summary>
        /// assumes  2 elements for src/dst level and more
        /// </summary>
        /// <param name="cells"></param>
        /// <returns></returns>
        public static MLModel1.ModelInput CreateModelInput(float[] cells)
        {
            var row = new MLModel1.ModelInput();

            // The float overload is shifted by two: cells[0] goes to Col2 and cells[1] to Col3,
            // and Col0 and Col1 are not set here.
            for (var i = 2; i < cells.Length + 2; i++)
            {
                var prop = _props[i];
                object val = Convert.ChangeType(cells[i - 2], prop.PropertyType);
                prop.SetValue(row, val);
            }
            return row;
        }
    }
}
