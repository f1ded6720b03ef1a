/*
 * Places scene components by hand, checking each one on its own without the game that would
 * normally put it in a scene. Each test starts from Engine.Reset, so objects from earlier tests
 * don't carry over. A component is created inactive, its fields are wired, and then it is
 * activated so that it wakes with everything in place. Engine.Step then advances one frame at a
 * time to check what the component does on each update. Logged captures printed output for the
 * tests that check error messages.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// The components that nothing in the game places, each placed as a scene would hold it (woken on activation).
public class ComponentTests
{
    /// <summary>
    /// Returns the text printed while the action runs, taken from Online.Printed, so a test can
    /// look for a component's error message.
    /// </summary>
    static string Logged(Action action) => Online.Printed(action);

    /// <summary>
    /// Passes when the two positions are less than 1e-3 apart, so float rounding in the projection
    /// doesn't fail the check; on failure the message shows both vectors.
    /// </summary>
    static void AssertNear(Vector3 expected, Vector3 actual) =>
        Assert.True((expected - actual).magnitude < 1e-3f, $"expected {expected}, got {actual}");

    [Fact]
    public void GunEffectTracker_keeps_the_tracker_at_the_bones_place_on_the_display_plane()
    {
        Engine.Reset();
        var go = new GameObject("Tracker");
        // The object stays inactive while the tracker's fields are set, so the tracker wakes on
        // SetActive(true) with all of them filled in.
        go.SetActive(false);
        var tracker = go.AddComponent<GunEffectTracker>();
        tracker.renderCamera = new GameObject("RenderCamera").AddComponent<Camera>();     // at 0, looking along +z
        tracker.displayPlane = new GameObject("Plane");
        tracker.displayPlane.transform.position = new Vector3(5, 0, 0);
        // The plane's mesh bounds are 10 wide and 10 deep around its origin, and the plane sits at
        // x = 5; the tracker maps the camera's view onto this area.
        tracker.displayPlane.AddComponent<MeshFilter>().sharedMesh = new Mesh { bounds = new Bounds(Vector3.zero, new Vector3(10, 0, 10)) };
        tracker.targetBone = new GameObject("Muzzle").transform;
        tracker.trackerObject = new GameObject("Effect").transform;
        tracker.offset = new Vector3(0, 1, 0);
        go.SetActive(true);

        // A bone straight ahead of the camera should land on the plane's centre, (5, 0, 0), plus
        // the offset; the expected y of 1.01 is the offset's 1 plus a further 0.01 that the
        // tracker adds itself.
        tracker.targetBone.position = new Vector3(0, 0, 10);           // the middle of the view: the plane's centre
        Engine.Step();
        AssertNear(new Vector3(5, 1.01f, 0), tracker.trackerObject.position);

        // With a 60° vertical view on a 1280×720 screen, half the view's width at depth 10 is
        // 10·tan30°·1280/720 ≈ 10.26; halving that gives ≈ 5.13 to the right, which is a quarter
        // of the full width.
        float quarter = 10 * Mathf.Tan(30 * Mathf.Deg2Rad) * 1280f / 720f / 2;   // a quarter of the view to the right
        tracker.targetBone.position = new Vector3(quarter, 0, 10);
        Engine.Step();
        // A quarter of the view maps to a quarter of the plane's width of 10, which is 2.5, but it
        // is subtracted from x: the plane shows the view mirrored.
        AssertNear(new Vector3(5 - 2.5f, 1.01f, 0), tracker.trackerObject.position);   // mirrored on the plane

        // A tracker woken without its display plane prints a message that names the missing field.
        var missing = new GameObject("Missing");
        missing.SetActive(false);
        missing.AddComponent<GunEffectTracker>().renderCamera = tracker.renderCamera;
        Assert.Contains("Display Plane", Logged(() => missing.SetActive(true)));
    }

    [Fact]
    public void RankPicker_builds_ten_named_entries_and_SetValue_centres_the_one_GetValue_reads()
    {
        Engine.Reset();
        // Added inactive, so the prefab, step and wrap content are all set before the picker wakes
        // and builds its entries.
        var picker = SceneKit.Add<RankPicker>("RankPicker", null, false);
        picker.x_fStep = 0.5f;
        picker.pfPicker = SceneKit.Prefab("Picker");
        SceneKit.Label("Label", picker.pfPicker.transform);
        var scroll = SceneKit.Add<UIScrollView>("Scroll", picker);
        picker.wrapH = SceneKit.Add<UIWrapContent>("Wrap", scroll);
        picker.wrapH.gameObject.AddComponent<UICenterOnChild>();
        picker.gameObject.SetActive(true);

        var entries = picker.wrapH.transform.Cast<Transform>().ToList();
        // Ten entries are named by value in steps of 50 and zero-padded to four digits: 0000, 0050
        // … 0450.
        Assert.Equal(Enumerable.Range(0, 10).Select(i => (i * 50).ToString("0000")), entries.Select(t => t.name));
        // Entry 3's label is its index times x_fStep: 3 × 0.5 = 1.5.
        Assert.Equal("1.5", entries[3].Find("Label").GetComponent<UILabel>().text);

        // SetValue centres the entry that has that name, and GetValue reads back the name of the
        // centred entry.
        picker.SetValue(150);
        Assert.Equal("0150", picker.GetValue());
        picker.SetValue(400);
        Assert.Equal("0400", picker.GetValue());
    }

    [Fact]
    public void Chip_PositionSeeker_finds_GoldPosition_under_its_root_else_anywhere_and_keeps_the_field_on_it()
    {
        Engine.Reset();
        var root = new GameObject("Lotto");
        // GoldPosition sits under the same root as the seeker, which is added inactive and woken
        // afterwards.
        var gold = SceneKit.Obj("GoldPosition", root.transform);
        var field = SceneKit.Obj("ForceField", root.transform, false);
        field.AddComponent<ParticleSystemForceField>();
        field.AddComponent<Chip_PositionSeeker>();
        field.SetActive(true);
        gold.transform.position = new Vector3(3, 4, 5);
        // Each step moves the force field onto GoldPosition's current place, so the field follows
        // the target when it moves.
        Engine.Step();
        AssertNear(new Vector3(3, 4, 5), field.transform.position);
        gold.transform.position = new Vector3(-1, 2, 0);
        Engine.Step();
        AssertNear(new Vector3(-1, 2, 0), field.transform.position);

        // An object with no GoldPosition under its own root still finds the one elsewhere in the
        // scene.
        var elsewhere = new GameObject("Other");
        elsewhere.AddComponent<ParticleSystemForceField>();
        elsewhere.AddComponent<Chip_PositionSeeker>();
        Engine.Step();
        AssertNear(new Vector3(-1, 2, 0), elsewhere.transform.position);

        // After the reset there is no GoldPosition anywhere, and the seeker's step prints that it
        // was not found.
        Engine.Reset();
        var alone = new GameObject("Alone");
        alone.AddComponent<ParticleSystemForceField>();
        alone.AddComponent<Chip_PositionSeeker>();
        Assert.Contains("'GoldPosition' not found!", Logged(Engine.Step));
    }

    [Fact]
    public void MentorRankSlot_shows_a_row_with_my_name_in_cyan_and_thousands_separators()
    {
        Engine.Reset();
        // The slot compares each row's name with this nickname to choose the name colour.
        MonoSingleton<DataManager>.instance.USER_NICKNAME = "Me";
        var slot = new GameObject("Slot").AddComponent<MentorRankSlot>();
        slot.labelRank = SceneKit.Label("Rank", slot);
        slot.labelName = SceneKit.Label("Name", slot);
        slot.labelPoint = SceneKit.Label("Point", slot);
        slot.labelReward = SceneKit.Label("Reward", slot);

        // Point and reward are printed with comma thousands separators: 12345 becomes 12,345 and
        // 1000000 becomes 1,000,000.
        slot.InitSet(new pktMentorRank { nRank = 2, szName = "Me", nPoint = 12345, nReward = 1000000 });
        Assert.Equal(new[] { "2", "Me", "12,345", "1,000,000" }, new[] { slot.labelRank, slot.labelName, slot.labelPoint, slot.labelReward }.Select(l => l.text));
        Assert.Equal(Color.cyan, slot.labelName.color);

        // A row with another name turns the name label back to white, so a reused slot loses its
        // cyan.
        slot.InitSet(new pktMentorRank { nRank = 3, szName = "Other" });
        Assert.Equal(Color.white, slot.labelName.color);
    }
}
