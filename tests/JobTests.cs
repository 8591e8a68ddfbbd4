/*
 * Drives one MainForm per test through a Harness, calling its private click and menu handlers by
 * name and answering the dialogs they open with queued steps. Every test that needs data first
 * writes the Lua text below to the temporary folder and loads it, then compares the tree, the
 * enabled buttons, the captions of shown windows or written files against fixed texts. Loaded,
 * Backup and Header are the expected results of loading that text, and Backup is also fed back in
 * as import input.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Gatherbook.Tests {
	/// <summary>
	/// One test for each job in the program's job list, through MainForm's own handlers.
	/// </summary>
	public class JobTests {
		// The first two copper spots lie 0.35 apart and fold into one; the second herb has no x.
		public const String Lua =
			"Other = {\n\t[\"a\"] = 1,\n}\n" +
			"GatherItems = {\n" +
			"\t[1] = {\n\t\t[3] = {\n\t\t\t[\"Copper Vein\"] = {\n" +
			"\t\t\t\t[1] = {\n\t\t\t\t\t[\"x\"] = 40.5,\n\t\t\t\t\t[\"y\"] = 30.25,\n\t\t\t\t\t[\"absx\"] = 0.5,\n\t\t\t\t\t[\"count\"] = 2,\n\t\t\t\t\t[\"gtype\"] = \"ORE\",\n\t\t\t\t\t[\"icon\"] = \"copper\",\n\t\t\t\t},\n" +
			"\t\t\t\t[2] = {\n\t\t\t\t\t[\"x\"] = 40.75,\n\t\t\t\t\t[\"y\"] = 30.5,\n\t\t\t\t\t[\"count\"] = 3,\n\t\t\t\t\t[\"gtype\"] = \"ORE\",\n\t\t\t\t},\n" +
			"\t\t\t\t[3] = {\n\t\t\t\t\t[\"x\"] = 70,\n\t\t\t\t\t[\"y\"] = 60,\n\t\t\t\t\t[\"count\"] = 1,\n\t\t\t\t\t[\"gtype\"] = \"ORE\",\n\t\t\t\t},\n" +
			"\t\t\t},\n\t\t},\n\t},\n" +
			"\t[2] = {\n\t\t[10] = {\n\t\t\t[\"Peacebloom\"] = {\n" +
			"\t\t\t\t[1] = {\n\t\t\t\t\t[\"x\"] = 20,\n\t\t\t\t\t[\"y\"] = 80,\n\t\t\t\t\t[\"count\"] = 4,\n\t\t\t\t\t[\"gtype\"] = \"HERB\",\n\t\t\t\t},\n" +
			"\t\t\t\t[2] = {\n\t\t\t\t\t[\"y\"] = 80,\n\t\t\t\t\t[\"count\"] = 9,\n\t\t\t\t},\n" +
			"\t\t\t},\n\t\t},\n\t},\n" +
			"}\n";

		/// <summary>
		/// After the first two copper spots fold, x is (40.5 + 40.75) / 2 = 40.625, y is (30.25 +
		/// 30.5) / 2 = 30.375 and the counts add up, 2 + 3 = 5; continent 1 zone 3 and continent 2
		/// zone 10 show as these names.
		/// </summary>
		const String Loaded =
			"Kalimdor > Darkshore > \"Copper Vein\" > 40.625, 30.375 x5\n" +
			"Kalimdor > Darkshore > \"Copper Vein\" > 70, 60 x1\n" +
			"Eastern Kingdoms > Elwynn Forest > \"Peacebloom\" > 20, 80 x4";

		const String Header = "GatherableName\tContinent\tZone\tX\tY\tAbsX\tAbsY\tCount\tGType\tIcon\r\n";
		/// <summary>
		/// The folded spot's absx is (0.5 + 0) / 2 = 0.25 and it keeps the first spot's icon; spots
		/// without an icon end in an empty last field.
		/// </summary>
		const String Backup = Header +
			"\"Copper Vein\"\t1\t3\t40.625\t30.375\t0.25\t0\t5\t\"ORE\"\t\"copper\"\r\n" +
			"\"Copper Vein\"\t1\t3\t70\t60\t0\t0\t1\t\"ORE\"\t\r\n" +
			"\"Peacebloom\"\t2\t10\t20\t80\t0\t0\t4\t\"HERB\"\t\r\n";

		[Fact]
		public void StartShowsTheWorldMapWithOnlyTheImportsOn() {
			using (Harness h = new Harness()) {
				// Every zone map must be loaded at start, and continent 1 needs one caption for
				// each map.
				Bitmap[][] maps = h.Field<Bitmap[][]>("zoneMaps");
				foreach (Bitmap[] continent in maps)
					Assert.DoesNotContain(null, continent);
				Assert.Equal(maps[1].Length, h.Field<String[][]>("zoneText")[1].Length);
				Assert.NotNull(h.Field<PictureBox>("pbMap").Image);
				// The Browse button must end 3 pixels inside the form's right edge.
				Assert.Equal(h.Form.ClientSize.Width - 3, h.Field<Button>("btnBrowse").Right);
				Assert.Equal("Import data, Merged import", h.Enabled());
				Assert.Empty(h.Shown);
			}
		}

		[Fact]
		public void LocateFillsTheBoxAndTheStartFolder() {
			using (Harness h = new Harness()) {
				String lua = h.Write("SavedVariables.lua", Lua);
				h.Answer(Harness.Pick(lua));
				h.Click("BrowseClick");
				Assert.Equal(lua, h.Field<TextBox>("txtFile").Text);
				// Picking a file records its folder as the start folder.
				Assert.Equal(h.Dir, h.Field<String>("globalLastDir"));
				Assert.Equal("Load file, Import data, Merged import", h.Enabled());
			}
		}

		[Fact]
		public void LoadFileFoldsCloseSpotsAndSkipsSpotsWithoutData() {
			using (Harness h = new Harness()) {
				h.Load(Lua);
				Assert.Equal(Loaded, h.Tree());
				// Save file stays off after a plain load.
				Assert.Equal("Load file, Backup data, Import data, Merged import, Clear data", h.Enabled());
				Assert.Empty(h.Shown);
			}
		}

		[Fact]
		public void MergedLoadKeepsTheLargerCount() {
			using (Harness h = new Harness()) {
				h.Load(Lua);
				h.Click("MergeClick");
				// Each fold averages the position; adding up would give 10, 1 and 8.
				Assert.Equal(Loaded.Replace("40.625, 30.375", "40.65625, 30.40625"), h.Tree());
				Assert.Contains("Save file", h.Enabled());
			}
		}

		[Fact]
		public void SaveFileAppendsTheDataAsLuaAndTurnsSaveOff() {
			using (Harness h = new Harness()) {
				h.Load(Lua);
				String copy = h.Write("Copy.lua", "-- kept\n");
				h.Field<TextBox>("txtFile").Text = copy;
				// Editing the file box alone is enough to turn Save file on.
				Assert.Contains("Save file", h.Enabled());
				h.Click("SaveClick");
				// The existing file text stays in front; each level gets its own table line before
				// the spots.
				Assert.Equal("-- kept\n" +
					"GatherItems = {};\n" +
					"GatherItems[1] = {};\n" +
					"GatherItems[1][3] = {};\n" +
					"GatherItems[1][3][\"Copper Vein\"] = {};\n" +
					"GatherItems[1][3][\"Copper Vein\"][1] = { x=40.625, y=30.375, absx=0.25, absy=0, count=5, gtype=\"ORE\", icon=\"copper\" };\n" +
					"GatherItems[1][3][\"Copper Vein\"][2] = { x=70, y=60, absx=0, absy=0, count=1, gtype=\"ORE\", icon=\"\" };\n" +
					"GatherItems[2] = {};\n" +
					"GatherItems[2][10] = {};\n" +
					"GatherItems[2][10][\"Peacebloom\"] = {};\n" +
					"GatherItems[2][10][\"Peacebloom\"][1] = { x=20, y=80, absx=0, absy=0, count=4, gtype=\"HERB\", icon=\"\" };\n",
					File.ReadAllText(copy));
				Assert.Equal(new String[] { "Alert:" }, h.Shown.ToArray());
				Assert.DoesNotContain("Save file", h.Enabled());
			}
		}

		[Fact]
		public void BackupWritesTheHeaderAndTheSpots() {
			using (Harness h = new Harness()) {
				h.Load(Lua);
				String tsv = Path.Combine(h.Dir, "Backup.tsv");
				h.Answer(Harness.Pick(tsv));
				h.Click("BackupClick");
				Assert.Equal(Backup, File.ReadAllText(tsv));
				// A save dialog and then a Message window are expected, in that order.
				Assert.Equal(new String[] { "Create a backup file", "Message" }, h.Shown.ToArray());
				Assert.Equal(h.Dir, h.Field<SaveFileDialog>("dlgBackup").InitialDirectory);
			}
		}

		[Fact]
		public void ImportReplacesTheDataAndRefusesAFileWithoutTheHeader() {
			using (Harness h = new Harness()) {
				h.Load(Lua);
				// Import drops the loaded spots, so only the imported one is left.
				h.Answer(Harness.Pick(h.Write("Backup.tsv", Header + "\"Tin\"\t1\t3\t10\t10\t0\t0\t2\t\"ORE\"\t\r\n")));
				h.Click("ImportClick");
				Assert.Equal("Kalimdor > Darkshore > \"Tin\" > 10, 10 x2", h.Tree());

				// A file without the header line leaves the tree empty.
				h.Answer(Harness.Pick(h.Write("Plain.tsv", Backup.Substring(Header.Length))));
				h.Click("ImportClick");
				Assert.Equal("", h.Tree());
				Assert.Equal(new String[] { "Open and load a backup file", "Open and load a backup file", "Message" }, h.Shown.ToArray());
			}
		}

		[Fact]
		public void MergedImportWorksRightAfterStart() {
			using (Harness h = new Harness()) {
				// Importing Backup right after start must rebuild the same tree as loading the Lua
				// text.
				h.Answer(Harness.Pick(h.Write("Backup.tsv", Backup)));
				h.Click("MergeImportClick");
				Assert.Equal(Loaded, h.Tree());
				Assert.Equal(new String[] { "Open and load a backup file" }, h.Shown.ToArray());
			}
		}

		[Fact]
		public void ClearEmptiesTheDataAndTurnsItsButtonsOff() {
			using (Harness h = new Harness()) {
				h.Load(Lua);
				h.Click("ClearClick");
				Assert.Equal("", h.Tree());
				// After Clear the backup text is empty, not even the header, unlike after deleting
				// every spot.
				Assert.Equal("", h.Call("genBackupFile", h.Field<ArrayList>("allMergeData")));
				Assert.Equal("Load file, Import data, Merged import", h.Enabled());
			}
		}

		[Fact]
		public void BrowsingTheTreeShowsMapsMarkersAndTheSpot() {
			using (Harness h = new Harness()) {
				h.Load(Lua);
				Bitmap[][] maps = h.Field<Bitmap[][]>("zoneMaps");
				PictureBox map = h.Field<PictureBox>("pbMap");

				// A continent shows its first map and no markers; a zone shows its own map and one
				// marker per spot.
				h.Select("Kalimdor");
				Assert.Same(maps[1][0], map.Image);
				Assert.Empty(h.Markers());

				h.Select("Kalimdor", "Darkshore");
				Assert.Same(maps[1][3], map.Image);
				Assert.Equal(2, h.Markers().Count);

				TreeNode spot = h.Select("Kalimdor", "Darkshore", "\"Copper Vein\"", "70, 60");
				PictureBox marker = (PictureBox)Assert.Single(h.Markers());
				Assert.Same(spot.Tag, marker.Tag);
				// With x = 70 the marker sits 0.7 of the map's width in, less 3 pixels.
				Assert.Equal(map.Left + (int)(map.Width * 0.7) - 3, marker.Left);
				Assert.Equal(((GatherPos)spot.Tag).item.Describe(), h.Field<TextBox>("txtGatherInfo").Text);
			}
		}

		[Fact]
		public void MarkerClickSelectsItsSpot() {
			using (Harness h = new Harness()) {
				h.Load(Lua);
				h.Select("Kalimdor", "Darkshore");
				// The second visible marker belongs to a spot, whose node the click must select,
				// leaving one marker.
				PictureBox marker = (PictureBox)h.Markers()[1];
				h.Call("MarkerClick", marker, EventArgs.Empty);
				Assert.Same(((GatherPos)marker.Tag).node, h.Field<TreeView>("tvGather").SelectedNode);
				Assert.Single(h.Markers());
			}
		}

		[Fact]
		public void MapDoubleClickMovesOneLevelUp() {
			using (Harness h = new Harness()) {
				h.Load(Lua);
				TreeNode spot = h.Select("Kalimdor", "Darkshore", "\"Copper Vein\"", "70, 60");
				// Two steps up from a spot reach the zone, so both copper markers come back.
				h.Click("PbMapDoubleClick");
				h.Click("PbMapDoubleClick");
				Assert.Same(spot.Parent.Parent, h.Field<TreeView>("tvGather").SelectedNode);
				Assert.Equal(2, h.Markers().Count);
			}
		}

		[Fact]
		public void DeleteLeavesSpotsAndBranchesOutOfSaveAndBackup() {
			using (Harness h = new Harness()) {
				h.Load(Lua);
				TreeView tree = h.Field<TreeView>("tvGather");
				h.Select("Kalimdor", "Darkshore", "\"Copper Vein\"", "70, 60");
				// Deleting through the tree menu works on a single spot and on a whole continent
				// branch.
				h.Menu(tree, "CmGatherDeleteClick");
				h.Select("Eastern Kingdoms");
				h.Menu(tree, "CmGatherDeleteClick");
				Assert.Equal("Kalimdor > Darkshore > \"Copper Vein\" > 40.625, 30.375 x5", h.Tree());
				// The file's spots fold into the deleted ones, which a merged load leaves out.
				h.Click("MergeClick");
				// Deletion stays on the folded entries, so the merged load brings back neither the
				// 70, 60 spot nor the herb.
				Assert.Equal("Kalimdor > Darkshore > \"Copper Vein\" > 40.65625, 30.40625 x5", h.Tree());

				h.Select("Kalimdor", "Darkshore");
				// The marker's menu deletes the last spot; backup and Lua output keep only their
				// fixed first lines.
				h.Menu((PictureBox)Assert.Single(h.Markers()), "CmGatherDeleteClick");
				Assert.Equal("", h.Tree());
				Assert.Equal(Header, h.Call("genBackupFile", h.Field<ArrayList>("allMergeData")));
				Assert.Equal("GatherItems = {};\n", h.Call("genLuaFile", h.Field<ArrayList>("allMergeData")));
			}
		}

		[Fact]
		public void ChangeItemCountShowsTheCountAndStoresTheNewOne() {
			using (Harness h = new Harness()) {
				h.Load(Lua);
				int[] seen = new int[1];
				h.Select("Kalimdor", "Darkshore");
				h.Answer(Harness.Count(8, seen));
				// The first marker is the folded spot, so the dialog shows 5 before 8 is entered;
				// the tree menu path then shows 1 before 3.
				h.Menu((PictureBox)h.Markers()[0], "CmGatherCountClick");
				Assert.Equal(5, seen[0]);

				h.Select("Kalimdor", "Darkshore", "\"Copper Vein\"", "70, 60");
				h.Answer(Harness.Count(3, seen));
				h.Menu(h.Field<TreeView>("tvGather"), "CmGatherCountClick");
				Assert.Equal(1, seen[0]);
				Assert.Equal(Loaded.Replace("x5", "x8").Replace("x1", "x3"), h.Tree());
				Assert.Contains("Count: 3", h.Field<TextBox>("txtGatherInfo").Text);
				Assert.Equal(new String[] { "Edit item count:", "Edit item count:" }, h.Shown.ToArray());
			}
		}
	}
}
