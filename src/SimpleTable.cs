/*
 * Lists every weapon with its type description in a GUI text, then shows the name of the first
 * weapon whose ID is above 4.
 */
using UnityEngine;
using SimpleSQL;

public class SimpleTable : MonoBehaviour
{
    public SimpleSQLManager		dbManager;
    public GUIText				outputText;

    // Use this for initialization
    void Start()
    {
        // The inner join leaves out weapons with no matching WeaponType row.
        SimpleDataTable t = dbManager.QueryGeneric("SELECT W.WeaponID, W.WeaponName, W.Damage, W.Cost, W.Weight, W.WeaponTypeID, T.Description AS WeaponTypeDescription FROM Weapon W JOIN WeaponType T ON W.WeaponTypeID = T.WeaponTypeID ORDER BY W.WeaponID ");
        outputText.text = "Weapons\n\n";
        int cnt = 0;
        foreach (SimpleDataRow row in t.rows)
        {
            // Positions follow the SELECT order, so row[1] is WeaponName and row[3] is Cost.
            outputText.text += "Name: '" + row[1].ToString() +
                                "' Damage:" + row["Damage"].ToString() +
                                " Cost:" + row[3].ToString() +
                                " Weight:" + row["Weight"].ToString() +
                                " Type:" + row["WeaponTypeDescription"] +
                                "\n";
            cnt++;
        }
        outputText.text += "\nFirst record where the WeaponID > 4: ";
        try
        {
            // A failed query, or a missing first row, goes to the catch below.
            outputText.text += dbManager.QueryGeneric("SELECT WeaponName FROM Weapon WHERE WeaponID > 4").rows[0][0].ToString() + "\n";
        }
        catch
        {
            outputText.text += "No record found\n";
        }
    }
}
