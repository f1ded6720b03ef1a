/*
 * Checks that the game's block and item tables load from the shipped files, and that the web
 * parser splits server answers into failures and data. The assembly attribute turns off parallel
 * runs for every test class, so tests that share the MonoSingleton instances and the Engine never
 * run at the same time.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameDataTests
{
    [Fact]
    public void LoadDataAll_reads_the_shipped_block_and_item_tables()
    {
        Engine.Reset();
        var table = MonoSingleton<TableManager>.instance;
        // Both maps are emptied first, so the assertions can only pass on what LoadDataAll reads.
        table.m_mapBlock.Clear();
        table.m_mapItem.Clear();

        table.LoadDataAll();

        Assert.Equal(2, table.GetTbBlockTimes(11));
        Assert.Equal(10, table.GetTbBlockValue(11));
        Assert.Equal(4, table.GetTbBlockValue(21));
        Assert.Equal(ItemType.Chipbox, table.GetTbItemType(1));
        Assert.True(table.IsTbItemSealed(1));
        Assert.False(table.IsTbItemSealed(52));
    }

    [Fact]
    public void WebParser_hands_an_answer_with_an_Error_as_a_failure_and_one_without_as_Data()
    {
        var parser = new WebParser();
        var got = new List<pAck<pktBettingAck>>();
        parser.On<pktBettingAck>("BlockBet", got.Add);

        // An answer with a non-empty Error becomes a failure carrying that text; the second answer
        // has an empty Error, so it is handled as data.
        parser.EmulMessageReceived("{\"Cmd\":\"BlockBet\",\"Error\":\"Insufficient Chip\"}");
        parser.EmulMessageReceived("{\"Cmd\":\"BlockBet\",\"data\":{\"nBlockNo\":12,\"nMyBlockBet\":10},\"Error\":\"\"}");

        Assert.False(got[0].bSuccess);
        Assert.Equal("Insufficient Chip", got[0].szError);
        Assert.True(got[1].bSuccess);
        Assert.Equal(12, got[1].Data.nBlockNo);
        Assert.Equal(10, got[1].Data.nMyBlockBet);
    }
}
