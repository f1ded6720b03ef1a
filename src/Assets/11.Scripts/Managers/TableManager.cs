/*
 * Loads two XML tables from Resources into dictionaries keyed by nNo and answers lookups on them.
 * LoadDataAll must run once before any getter; each element named Object becomes one row. Integer
 * attributes go through Convert.ToInt32, so a missing attribute becomes 0. A repeated nNo, or a
 * second call to LoadDataAll, makes Dictionary.Add throw ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

public class tbBlock
{
    public int nNo;
    public int nWinTimes;
    public int nValue;
    public string szExp;
}
public class tbItem
{
    public int nNo;
    public string szName;
    public ItemType eType;
    public int nAmount;
    public ItemUnitType eUnit;
    public int nPrice;
    public string szItems;
    public string szExp;
}

public class TableManager : MonoSingleton<TableManager>
{
    [NonSerialized]
    public Dictionary<int, tbBlock> m_mapBlock = new Dictionary<int, tbBlock>();
    [NonSerialized]
    public Dictionary<int, tbItem> m_mapItem = new Dictionary<int, tbItem>();
    /// <summary>
    /// Each parser takes the whole text of the table file and fills its own dictionary.
    /// </summary>
    delegate void delParseXml(string strText);

    public void LoadDataAll()
    {
        LoadData("tb_Dice_Block", new delParseXml(ParseXml_DiceBlock));
        LoadData("tb_Dice_Item", new delParseXml(ParseXml_DiceItem));
    }

    private void LoadData(string szName, delParseXml parse)
    {
        // For example, tb_Dice_Block loads from Resources/Table/tb_Dice_Block; a missing asset
        // only logs an error and leaves that dictionary empty.
        TextAsset txtAsset = Resources.Load<TextAsset>("Table/" + szName);
        if (null != txtAsset)
        {
            parse.Invoke(txtAsset.text);
        }
        else
        {
            Debug.LogError("Load Fail : " + szName);
        }
    }

    void ParseXml_DiceBlock(string text)
    {
        XmlTextReader reader = new XmlTextReader(new StringReader(text));
        // A null resolver stops the reader from fetching external resources referenced by the XML.
        reader.XmlResolver = null;
        while (reader.Read())
        {
            // Only Object elements are read; their position in the document and any other elements
            // are ignored.
            if (reader.NodeType == XmlNodeType.Element && "Object" == reader.Name)
            {
                tbBlock item = new tbBlock();
                item.nNo = Convert.ToInt32(reader.GetAttribute("nNo"));
                item.nWinTimes = Convert.ToInt32(reader.GetAttribute("nWinTimes"));
                item.nValue = Convert.ToInt32(reader.GetAttribute("nValue"));
                item.szExp = reader.GetAttribute("szExp");
                m_mapBlock.Add(item.nNo, item);
            }
        }
        reader.Close();
    }

    void ParseXml_DiceItem(string text)
    {
        XmlTextReader reader = new XmlTextReader(new StringReader(text));
        reader.XmlResolver = null;
        while (reader.Read())
        {
            if (reader.NodeType == XmlNodeType.Element && "Object" == reader.Name)
            {
                tbItem item = new tbItem();
                item.nNo = Convert.ToInt32(reader.GetAttribute("nNo"));
                item.szName = reader.GetAttribute("szName");
                // The integer is cast straight to the enum, so numbers that are not defined in the
                // enum are still stored.
                item.eType = (ItemType)Convert.ToInt32(reader.GetAttribute("eType"));
                item.nAmount = Convert.ToInt32(reader.GetAttribute("nAmount"));
                item.eUnit = (ItemUnitType)Convert.ToInt32(reader.GetAttribute("eUnit"));
                item.nPrice = Convert.ToInt32(reader.GetAttribute("nPrice"));
                item.szItems = reader.GetAttribute("szItems");
                item.szExp = reader.GetAttribute("szExp");
                m_mapItem.Add(item.nNo, item);
            }
        }
        reader.Close();
    }

    /// <summary>
    /// The direct indexer throws KeyNotFoundException for an unknown block, unlike GetTbBlockExp,
    /// which returns "-".
    /// </summary>
    public int GetTbBlockValue(int nBlockNo)
    {
        return m_mapBlock[nBlockNo].nValue;
    }
    public int GetTbBlockTimes(int nBlockNo)
    {
        return m_mapBlock[nBlockNo].nWinTimes;
    }
    public string GetTbBlockExp(int nBlockNo)
    {
        if (m_mapBlock.ContainsKey(nBlockNo))
        {
            return m_mapBlock[nBlockNo].szExp;
        }
        else
        {
            return "-";
        }
    }
    public int GetTbItemAmount(int nItemNo)
    {
        return m_mapItem[nItemNo].nAmount;
    }
    public ItemType GetTbItemType(int nItemNo)
    {
        return m_mapItem[nItemNo].eType;
    }
    /// <summary>
    /// An unknown item gives false; otherwise the result is true when the item's enum value is
    /// below ItemType.Essence_1.
    /// </summary>
    public bool IsTbItemSealed(int nItemNo)
    {
        if (!m_mapItem.ContainsKey(nItemNo))
        {
            return false;
        }
        return m_mapItem[nItemNo].eType < ItemType.Essence_1;
    }
    /// <summary>
    /// Throws KeyNotFoundException for an item number that is not in the table.
    /// </summary>
    public bool IsTbItemCountable(int nItemNo)
    {
        return (m_mapItem[nItemNo].eUnit == ItemUnitType.Count);
    }
}
