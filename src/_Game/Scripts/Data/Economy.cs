/*
 * Reads economy values from a SpreadsheetData asset named "Economy" in Resources. The asset is
 * loaded into a static key-to-cell dictionary on first access and kept from then on.
 * GetRawValueForKey returns the cell text, or null for a missing key. GetValueForKey parses the
 * text as an int, or returns 0 for a missing key.
 */
using System.Collections.Generic;
using UnityEngine;

public class Economy
{ 
    private static Dictionary<string, SpreadsheetData.Cell> _economyData = null;

    private static Dictionary<string, SpreadsheetData.Cell> economyData
    {
        get 
        {
            if(_economyData == null)
            {
                _economyData = LoadEconomyData();
            }
            return _economyData;
        }
    }

    public static string GetRawValueForKey(string key)
    {
        if (economyData.ContainsKey(key))
        {
            return economyData[key].value;
        }
        return null;
    }

    public static int GetValueForKey(string key)
    {
        if (economyData.ContainsKey(key))
        {
            // int.Parse throws on non-numeric text, so only numeric cells should be read through
            // this method.
            return int.Parse(economyData[key].value);
        }
        return 0;
    }
    private static Dictionary<string, SpreadsheetData.Cell> LoadEconomyData()
    {
        Dictionary<string, SpreadsheetData.Cell> dict = new Dictionary<string, SpreadsheetData.Cell>();
        SpreadsheetData spreadsheet = Resources.Load<SpreadsheetData>("Economy");
        foreach (SpreadsheetData.Cell cell in spreadsheet.cells)
        {
            // Add throws on a duplicate key, so the spreadsheet's cell keys must be unique.
            dict.Add(cell.key, cell);
        }
        return dict;
    }
}
