/*
 * Holds a grid of strings as rows of columns, with row 0 used as the header row that names each
 * column. Parse fills the grid through CsvUtil and ToCsvString writes it back with the same
 * escaping rules. Header lookups map a name to its column index in row 0, and the string-keyed
 * GetCell and SetCell are built on them. SetCell grows the grid as needed, while GetCell returns
 * null for any position outside it.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace GameCore
{
    public class CsvTable
    {
        // Data is [row][column]
        private List<List<string>> _data;

        public List<List<string>> data
        {
            // Creates an empty grid on first access so callers never see null.
            get => _data ??= new List<List<string>>();
            private set => _data = value;
        }

        public static CsvTable Parse(string table, char delimiter = ',', char qualifier = '"',
            bool includeEmptyRows = false)
        {
            return new CsvTable()
            {
                data = CsvUtil.Parse(table, delimiter, qualifier, includeEmptyRows)
            };
        }

        public string ToCsvString(char delimiter = ',')
        {
            return data.ToCsvString(delimiter);
        }

        public int AddHeader(string header)
        {
            if (data.Count == 0)
                data.Add(new List<string>());
            data[0].Add(header);
            // The new header is always last in row 0, so its index is the count minus one.
            return data[0].Count - 1;
        }

        public string GetCell(int rowIndex, int colIndex)
        {
            if (rowIndex < 0 || data.Count <= rowIndex)
                return null;
            if (colIndex < 0 || data[rowIndex].Count <= colIndex)
                return null;
            return data[rowIndex][colIndex];
        }

        public void SetCell(int rowIndex, int colIndex, string value)
        {
            // Pads with empty rows and empty-string cells, e.g. SetCell(2, 3, v) on an empty table
            // adds rows 0 to 2 and cells 0 to 3 in row 2 before writing.
            while (data.Count <= rowIndex)
                data.Add(new List<string>());
            var row = data[rowIndex];
            while (row.Count <= colIndex)
                row.Add("");
            row[colIndex] = value;
        }

        public int GetHeaderIndex(string header)
        {
            if (data.Count == 0) return -1;
            return data[0].IndexOf(header);
        }

        public int GetOrAddHeader(string header)
        {
            int index = GetHeaderIndex(header);
            if (index == -1)
                index = AddHeader(header);

            return index;
        }

        public IEnumerable<string> GetRowsAtColumn(int colIndex)
        {
            return GetRows().Select(x => x.Elem(colIndex));
        }

        public IEnumerable<string> GetRow(int rowIndex)
        {
            return data.Elem(rowIndex);
        }

        public IEnumerable<List<string>> GetRows()
        {
            return data;
        }

        public IEnumerable<List<string>> GetContentRows()
        {
            return data.Skip(1);
        }

        public IEnumerable<int> GetRowIndices(bool includeHeader = false)
        {
            // Row 0 is the header, so content indices start at 1; Max keeps the count at zero for
            // an empty table, e.g. 4 rows give 1, 2, 3.
            if (!includeHeader)
                return Enumerable.Range(1, System.Math.Max(0, data.Count - 1));
            return Enumerable.Range(0, data.Count);
        }

        public int AddRow()
        {
            data.Add(new List<string>());
            return data.Count - 1;
        }

        public void SetCell(int rowIndex, string header, string value)
        {
            // An unknown header is appended to row 0 first, so writing by name creates the column.
            SetCell(rowIndex, GetOrAddHeader(header), value);
        }

        public string GetCell(int rowIndex, string header)
        {
            // An unknown header yields -1, which the index overload turns into null.
            return GetCell(rowIndex, GetHeaderIndex(header));
        }

        public List<string> GetHeaders()
        {
            return data.Elem(0);
        }
    }
}
