using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A sheet of key/value cells (the economy sheet, Resources "Economy")
/// </summary>
public class SpreadsheetData : ScriptableObject
{
    [Serializable]
    public class Cell
    {
        public string key;
        public string value;
    }

    public List<Cell> cells;
}
