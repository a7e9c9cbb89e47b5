/*
 * Serves single string fields from JSON data tables, loading each table from Resources on its
 * first request and keeping the parsed rows for later calls. A missing table, row or field is
 * logged as an error and gives an empty string, so callers cannot tell it from a stored empty
 * value.
 */
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

/// <summary>
/// Data tables from Resources/Data/&lt;table&gt;: a JSON object of rows by id, each row an object of string
/// fields.
/// </summary>
public class YJDataManager
{
    private static YJDataManager instance;

    public static YJDataManager Instance
    {
        get { return instance ?? (instance = new YJDataManager()); }
    }

    private Dictionary<string, Dictionary<string, object>> tables = new Dictionary<string, Dictionary<string, object>>();

    public string GetString(string table, string key, string field)
    {
        Dictionary<string, object> rows;
        if (!tables.TryGetValue(table, out rows))
        {
            TextAsset text = Resources.Load("Data/" + table, typeof(TextAsset)) as TextAsset;
            rows = text == null ? null : Json.Deserialize(text.text) as Dictionary<string, object>;
            // A table that fails to load or parse is not cached, so each later request for it
            // tries Resources again.
            if (rows == null)
            {
                Debug.LogError("no data table:" + table);
                return string.Empty;
            }
            tables.Add(table, rows);
        }

        object row;
        string value;
        if (!rows.TryGetValue(key, out row) || !row.ToDict_Str_Str().TryGetValue(field, out value))
        {
            Debug.LogError(string.Format("no data {0}[{1}].{2}", table, key, field));
            return string.Empty;
        }
        return value;
    }
}
