/*
 * Tests ItemData's record parsing, key reading and merging on their own, and MainForm's Lua reader
 * through a Harness. Expected texts use the tab-separated field order of ToString: name,
 * continent, zone, x, y, absx, absy, count, gtype, icon.
 */
using System;
using System.Collections;
using Xunit;

namespace Gatherbook.Tests {
	/// <summary>
	/// The rules that loading, merging and backups rest on.
	/// </summary>
	public class RuleTests {
		[Fact]
		public void BackupRecordsParseBackAndShortOnesResetTheRest() {
			ItemData id = new ItemData();
			id.Parse("\"Tin\"\t2\t7\t12.5\t0.1\t0.25\t0.75\t3\t\"ORE\"\t\"tin\"");
			Assert.Equal("\"Tin\"\t2\t7\t12.5\t0.1\t0.25\t0.75\t3\t\"ORE\"\t\"tin\"", id.ToString());
			// Fields missing from a short record fall back to 0 or empty, and the record then
			// counts as having no data.
			id.Parse("\"Iron\"\t1");
			Assert.Equal("\"Iron\"\t1\t0\t0\t0\t0\t0\t0\t\t", id.ToString());
			Assert.False(id.hasData);
		}

		[Fact]
		public void AddKVStripsQuotesAndTrailingPunctuationAndIgnoresUnknownKeys() {
			ItemData id = new ItemData();
			// Quotes and trailing commas and braces are cut before the number is read; the unknown
			// "name" key changes nothing.
			id.addKV("\"x\"", "0.4213 },");
			id.addKV("\"count\"", "3,");
			id.addKV("\"gtype\"", "\"ORE\",");
			id.addKV("\"name\"", "\"Gold\",");
			Assert.Equal("\t0\t0\t0.4213\t0\t0\t0\t3\t\"ORE\"\t", id.ToString());
			Assert.Throws<FormatException>(() => id.addKV("y", "\"none\""));
		}

		[Fact]
		public void MergeAddsUpOrKeepsTheLargerCountAndKeepsDeletion() {
			ItemData a = new ItemData();
			a.Parse("n\t1\t1\t10\t20\t0\t0\t4");
			ItemData b = new ItemData();
			b.Parse("n\t1\t1\t10.5\t20.5\t0\t0\t3");
			b.deleted = true;
			// The positions average to 10.25, 20.25; without adding, the count stays at the larger
			// 4, and the deleted mark carries over.
			a.merge(b, false);
			Assert.Equal("n\t1\t1\t10.25\t20.25\t0\t0\t4\t\t", a.ToString());
			Assert.True(a.deleted);
			a.merge(b, true);
			// Adding gives 4 + 3 = 7.
			Assert.Equal(7, a.count);
		}

		[Fact]
		public void LuaLoadReadsOnlyTheFirstGatherItemsTableAtItsOwnDepths() {
			using (Harness h = new Harness()) {
				String lua = h.Write("Depth.lua",
					"Before = {\n\t[1] = {\n\t\t[2] = {\n\t\t},\n\t},\n}\n" +
					"GatherItems = {\n\t[\"x\"] = 5,\n\t[1] = {\n\t\t[2] = {\n\t\t\t[\"A\"] = {\n\t\t\t\t[\"x\"] = 7,\n" +
					"\t\t\t\t[1] = {\n\t\t\t\t\t[\"x\"] = 5,\n\t\t\t\t\t[\"y\"] = 6,\n\t\t\t\t},\n\t\t\t},\n\t\t},\n\t},\n}\n" +
					"GatherItems = {\n\t[1] = {\n\t\t[2] = {\n\t\t\t[\"B\"] = {\n\t\t\t\t[1] = {\n\t\t\t\t\t[\"x\"] = 5,\n\t\t\t\t\t[\"y\"] = 6,\n\t\t\t\t},\n\t\t\t},\n\t\t},\n\t},\n}\n");
				// Only the first GatherItems table counts; its "x" entries above spot depth and
				// the other tables are passed over.
				ArrayList items = (ArrayList)h.Call("luaLoad", lua, true, true);
				Assert.Equal("\"A\"\t1\t2\t5\t6\t0\t0\t0\t\t", Assert.Single(items).ToString());
			}
		}
	}
}
