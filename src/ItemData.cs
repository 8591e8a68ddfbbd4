/*
 * Holds one gathered item's location record and converts it between several text forms. addKV
 * fills fields from key/value pairs. ToString and Parse write and read a tab-separated record with
 * the same field order. Describe builds readable text, and GetLua emits Lua table assignments.
 * GetLua keeps a per-instance lastID table, so repeated calls on one instance declare each table
 * only once and keep numbering its entries.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace Gatherbook {
	public class ItemData {
		/// <summary>
		/// Removes every character except digits and dots, so a value like " 45.2," becomes "45.2".
		/// </summary>
		static Regex notNumbers = new Regex(@"[^0-9\.]+");
		/// <summary>
		/// Matches any trailing run of spaces, tabs, line breaks and commas.
		/// </summary>
		static Regex lineEnd = new Regex(@"[ \t\r\n\,]+$");
		
		// stored info:
		public string	name = "";
		public int		continent = 0;
		public int		zone = 0;
		public double	x = 0;
		public double	y = 0;
		public double	absx = 0;
		public double	absy = 0;
		public int		count = 0;
		public string 	gtype = "";
		public string 	icon = "";
		public bool		deleted = false;
		
		private Hashtable lastID = new Hashtable();
		
		/// <summary>
		/// True only when continent, zone, x and y are all positive, the name is non-empty and the
		/// record is not deleted.
		/// </summary>
		public bool		hasData {
			get {
				return	continent > 0 &&
						zone > 0 &&
						name != "" &&
						x > 0 &&
						y > 0 &&
						!deleted;
			}
		}
		
		public ItemData() {
		}

		public ItemData(ItemData id) {
			setTo(id);
		}

		private string prepVal(string input) {
			return notNumbers.Replace(input, "");
		}

		private string prepStr(string input) {
			return lineEnd.Replace(input, "");
		}

		/// <summary>
		/// Quotes and whitespace are trimmed from the key, and unknown keys are ignored. Name,
		/// continent and zone are never set here. If nothing numeric survives prepVal, the empty
		/// string makes Parse throw a FormatException.
		/// </summary>
		public void addKV(string key, string value) {
			NumberFormatInfo nfi = NumberFormatInfo.InvariantInfo;
			string k = key.Trim("\" \t".ToCharArray());
			string v = value.TrimEnd(", \t".ToCharArray());
			if (k == "x") {
				x = double.Parse(prepVal(v), nfi);
			} else if (k == "y") {
				y = double.Parse(prepVal(v), nfi);
			} else if (k == "absx") {
				absx = double.Parse(prepVal(v), nfi);
			} else if (k == "absy") {
				absy = double.Parse(prepVal(v), nfi);
			} else if (k == "count") {
				count = int.Parse(prepVal(v), nfi);
			} else if (k == "gtype") {
				gtype = prepStr(v);
			} else if (k == "icon") {
				icon = prepStr(v);
			}
		}
		
		/// <summary>
		/// Resets the location data but keeps name, continent and zone.
		/// </summary>
		public void	Clean() {
			x = 0;
			y = 0;
			absx = 0;
			absy = 0;
			count = 0;
			gtype = "";
			icon = "";
			deleted = false;
		}
		
		public void	setTo(ItemData id) {
			name		= id.name;
			continent	= id.continent;
			zone		= id.zone;
			x			= id.x;
			y			= id.y;
			absx		= id.absx;
			absy		= id.absy;
			count		= id.count;
			gtype		= id.gtype;
			icon		= id.icon;
			deleted		= id.deleted;
		}

		// ToString outputs as a tab-delineated record:
		public override string ToString() {
			NumberFormatInfo nfi = NumberFormatInfo.InvariantInfo;
			// The "r" round-trip format lets Parse recover the exact same doubles. The field order
			// matches Parse's indices.
			return string.Format(nfi, "{0}\t{1:d}\t{2:d}\t{3:r}\t{4:r}\t{5:r}\t{6:r}\t{7:d}\t{8}\t{9}",
								 name, continent, zone, x, y,
								 absx, absy, count, gtype, icon);
		}
		
		public string Describe() {
			NumberFormatInfo nfi = NumberFormatInfo.InvariantInfo;
			char[] trimmings = "\" ".ToCharArray();
			// An empty icon is shown as "autodetect", and surrounding quotes are trimmed for
			// display.
			string iconString = "autodetect";
			if (icon != "") {
				iconString = icon.Trim(trimmings);
			}
			
			return string.Format(nfi, "Name: {0}\r\nContinent {1:d}, Zone {2:d}\r\nCoords = ({3:r}, {4:r})\r\nAbsolute = ({5:r}, {6:r})\r\nCount: {7:d}\r\nType: {8}({9})",
								 name.Trim(trimmings), continent, zone, x, y,
								 absx, absy, count, gtype.Trim(trimmings), iconString);
		}
		
		public void Parse(string input) {
			NumberFormatInfo nfi = NumberFormatInfo.InvariantInfo;
			string[] sf = input.Split("\t".ToCharArray());
			Clean();
			
			name = "";
			continent = 0;
			zone = 0;
			
			// A shorter record leaves the later fields at their cleared defaults; a three-field
			// line, for example, sets only name, continent and zone. Fields beyond the tenth are
			// ignored.
			int	i = sf.Length;
			if (i >= 10) icon = sf[9];
			if (i >= 9) gtype = sf[8];
			if (i >= 8) count = int.Parse(sf[7], nfi);
			if (i >= 7) absy = double.Parse(sf[6], nfi);
			if (i >= 6) absx = double.Parse(sf[5], nfi);
			if (i >= 5) y = double.Parse(sf[4], nfi);
			if (i >= 4) x = double.Parse(sf[3], nfi);
			if (i >= 3) zone = int.Parse(sf[2], nfi);
			if (i >= 2) continent = int.Parse(sf[1], nfi);
			if (i >= 1) name = sf[0];
		}

		public string GetLua() {
			NumberFormatInfo nfi = NumberFormatInfo.InvariantInfo;
			string output = "";
			
			// The first call for continent 1, zone 2 emits declarations for [1], [1][2] and the
			// name table, then entry [1]. A second call on the same instance emits only entry [2].
			string k = string.Format(nfi,"[{0:d}]", continent);
			if (!lastID.ContainsKey(k)) {
				lastID[k] = true;
				output += string.Format(nfi, "GatherItems{0} = {{}};\n", k);
			}
			k = string.Format(nfi,"[{0:d}][{1:d}]", continent, zone);
			if (!lastID.ContainsKey(k)) {
				lastID[k] = true;
				output += string.Format(nfi, "GatherItems{0} = {{}};\n", k);
			}
			k = string.Format(nfi,"[{0:d}][{1:d}][{2}]", continent, zone, name);
			int index;
			if (!lastID.ContainsKey(k)) {
				index = 1;
				output += string.Format(nfi, "GatherItems{0} = {{}};\n", k);
			} else {
				index = (int)lastID[k] + 1;
			}
			lastID[k] = index;
			// This also changes the stored icon, so later output shows the two quote characters as
			// well.
			if (icon == "") icon = "\"\"";
			output += string.Format(nfi, "GatherItems{0}[{1:d}] = {{ x={2:r}, y={3:r}, absx={4:r}, absy={5:r}, count={6:d}, gtype={7}, icon={8} }};\n", k, index,
									x, y, absx, absy, count, gtype, icon);
			return output;
		}
		
		/// <summary>
		/// Straight-line distance using only x and y; the absolute coordinates are ignored.
		/// </summary>
		public double distFrom(ItemData id) {
			double xd = x - id.x;
			double yd = y - id.y;
			double d = Math.Sqrt(xd*xd + yd*yd);
			return d;
		}
		
		/// <summary>
		/// With addUp the counts are summed; otherwise the larger count is kept. Coordinates are
		/// averaged pairwise, so repeated merges weight later items more: x of 10 merged with 20
		/// gives 15, and then merged with 30 gives 22.5. Deleted can only be set to true here,
		/// never cleared.
		/// </summary>
		public void merge(ItemData id, bool addUp) {
			if (addUp) {
				count += id.count;
			} else if (count < id.count) {
				count = id.count;
			}
			x = (x+id.x)/2;
			y = (y+id.y)/2;
			absx = (absx+id.absx)/2;
			absy = (absy+id.absy)/2;
			if (id.deleted) {
				deleted = id.deleted;
			}
		}
	}
}
