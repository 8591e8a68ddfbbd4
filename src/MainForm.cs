/*
 * Runs a Windows Forms window that loads gathering records from a Lua saved-variables file or a
 * tab-separated backup, shows them as a continent, zone, name and position tree with markers on a
 * zone map, and writes them back out. Both loaders feed records through addMergeData into two
 * shared stores: mergeData, grouped by continent, zone and name, and the flat allMergeData list
 * that the writers walk. buildTable rebuilds the tree from mergeData after each change. Tree nodes
 * and map markers carry GatherPos tags that link them back to their records. Deleting only flags a
 * record, and every edit clears dataIsSavedVar so that DisenableButtons can recompute which
 * buttons apply. The Load handler must run setupMapInfo and initMergeData before any other handler
 * touches the maps or stores.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Resources;
using System.Reflection;
using System.IO;

namespace Gatherbook
{
	/// <summary>
	/// The window is also the program's entry point; all data lives in its fields, which the event
	/// handlers below read and replace.
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btnLoad;
		private System.Windows.Forms.Button btnBackup;
		private System.Windows.Forms.Label lblLocate;
		private System.Windows.Forms.OpenFileDialog dlgOpen;
		private System.Windows.Forms.SaveFileDialog dlgBackup;
		private System.Windows.Forms.PictureBox pbMap;
		private System.Windows.Forms.Button btnBrowse;
		private System.Windows.Forms.OpenFileDialog dlgImport;
		private System.Windows.Forms.Button btnSave;
		private System.Windows.Forms.TreeView tvGather;
		private System.Windows.Forms.Button btnClear;
		private System.Windows.Forms.TextBox txtFile;
		private System.Windows.Forms.Button btnImport;
		private System.Windows.Forms.MenuItem cmGatherCount;
		private System.Windows.Forms.Button btnMerge;
		private System.Windows.Forms.ContextMenu cmGather;
		private System.Windows.Forms.Button btnMergeImport;
		private System.Windows.Forms.ToolTip tip;
		private System.Windows.Forms.TextBox txtGatherInfo;
		private System.Windows.Forms.MenuItem cmGatherDelete;

		/// <summary>
		/// Display names indexed [continent][zone], where zone 0 is the continent itself; row 0 is
		/// never filled, and buildTable reads only rows 1 and 2.
		/// </summary>
		private String[][] zoneText;
		/// <summary>
		/// Map bitmaps indexed like zoneText, with [0][0] holding the world map that is shown for
		/// continent 0.
		/// </summary>
		private Bitmap[][] zoneMaps;
		/// <summary>
		/// Records grouped as [continent][zone] Hashtables keyed by item name, each value an
		/// ArrayList of ItemData; initMergeData sizes it 5 by 50.
		/// </summary>
		private Hashtable[][] mergeData;
		/// <summary>
		/// Every record stored by addMergeData, in insertion order, including ones flagged deleted;
		/// the backup and Lua writers iterate this list.
		/// </summary>
		private ArrayList allMergeData;

		/// <summary>
		/// False only while the file box still names the file last loaded or saved and nothing has
		/// changed since; any import, clear, merge or edit clears dataIsSavedVar and makes this
		/// true.
		/// </summary>
		private Boolean isModified
		{
			get
			{
				if (txtFile.Text == savedVarFile && dataIsSavedVar)
					return false;
				return true;
			}
		}

		// a collection of markers for gathering stuff
		private System.Windows.Forms.PictureBox[] pbMarker = new System.Windows.Forms.PictureBox[250];
		/// <summary>
		/// Path of the file last loaded or successfully saved, compared with txtFile by isModified.
		/// </summary>
		private String savedVarFile = "";
		private Boolean dataIsSavedVar = true;
		/// <summary>
		/// Folder of the last file picked in any dialog, used to seed the backup and import
		/// dialogs; null until a file is picked.
		/// </summary>
		private String globalLastDir = null;
		private int pbMarkerCur = 0;							// index of the next free marker

		private System.Windows.Forms.TreeNode cmGatherNode = null;	// context menu tree node
		private GatherPos cmGatherPos = null;						// context menu gatherpos

		private const String GatherbookHeader = "GatherableName\tContinent\tZone\tX\tY\tAbsX\tAbsY\tCount\tGType\tIcon";
        
		private IContainer components;

        /// <summary>
        /// Builds the marker pool before InitializeComponent, so the markers get lower indices in
        /// Controls than the map added later, and WinForms draws lower-index controls in front.
        /// </summary>
        public MainForm()
		{
			// Create & add marker point PictureBoxes for the map
			Bitmap mkr  = getMap("Marker");
			for (int i = 0; i < pbMarker.Length; i++)
			{
				pbMarker[i] = new PictureBox();
				pbMarker[i].Image = mkr;
				// These positions are overwritten by addMarker before a marker is made visible.
				pbMarker[i].Location = new System.Drawing.Point( 280 + 2*i, 80 + 2*i);
				pbMarker[i].Name = "pbMarker" + i ;
				pbMarker[i].Size = new System.Drawing.Size(7, 7);
				pbMarker[i].TabIndex = 12;
				pbMarker[i].TabStop = false;
				pbMarker[i].Visible = false;
				pbMarker[i].Click += new System.EventHandler(this.MarkerClick);
				this.Controls.Add(pbMarker[i]);
			}

			// Required for Windows Form Designer support
			InitializeComponent();

			// cmGather exists only after InitializeComponent has run, so the markers get their
			// context menu in this second pass.
			for (int i = 0; i < pbMarker.Length; i++)
				pbMarker[i].ContextMenu = cmGather;
		}

		// The main entry point for the application.
		[STAThread]
		public static void Main(string[] args)
		{
			Application.Run(new MainForm());
		}

		#region Windows Forms Designer generated code
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainForm));
			this.cmGatherDelete = new System.Windows.Forms.MenuItem();
			this.txtGatherInfo = new System.Windows.Forms.TextBox();
			this.tip = new System.Windows.Forms.ToolTip(this.components);
			this.btnMergeImport = new System.Windows.Forms.Button();
			this.cmGather = new System.Windows.Forms.ContextMenu();
			this.btnMerge = new System.Windows.Forms.Button();
			this.cmGatherCount = new System.Windows.Forms.MenuItem();
			this.btnImport = new System.Windows.Forms.Button();
			this.txtFile = new System.Windows.Forms.TextBox();
			this.btnClear = new System.Windows.Forms.Button();
			this.tvGather = new System.Windows.Forms.TreeView();
			this.btnSave = new System.Windows.Forms.Button();
			this.dlgImport = new System.Windows.Forms.OpenFileDialog();
			this.btnBrowse = new System.Windows.Forms.Button();
			this.pbMap = new System.Windows.Forms.PictureBox();
			this.dlgBackup = new System.Windows.Forms.SaveFileDialog();
			this.dlgOpen = new System.Windows.Forms.OpenFileDialog();
			this.lblLocate = new System.Windows.Forms.Label();
			this.btnBackup = new System.Windows.Forms.Button();
			this.btnLoad = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// cmGatherDelete
			// 
			this.cmGatherDelete.Index = 0;
			this.cmGatherDelete.Text = "&Delete this item";
			this.cmGatherDelete.Click += new System.EventHandler(this.CmGatherDeleteClick);
			// 
			// txtGatherInfo
			// 
			this.txtGatherInfo.BackColor = System.Drawing.SystemColors.ScrollBar;
			this.txtGatherInfo.Location = new System.Drawing.Point(8, 216);
			this.txtGatherInfo.Multiline = true;
			this.txtGatherInfo.Name = "txtGatherInfo";
			this.txtGatherInfo.ReadOnly = true;
			this.txtGatherInfo.Size = new System.Drawing.Size(160, 88);
			this.txtGatherInfo.TabIndex = 11;
			this.txtGatherInfo.Text = "";
			this.txtGatherInfo.WordWrap = false;
			// 
			// tip
			// 
			this.tip.AutomaticDelay = 100;
			this.tip.AutoPopDelay = 4000;
			this.tip.InitialDelay = 1500;
			this.tip.ReshowDelay = 200;
			// 
			// btnMergeImport
			// 
			this.btnMergeImport.Image = ((System.Drawing.Image)(resources.GetObject("btnMergeImport.Image")));
			this.btnMergeImport.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnMergeImport.Location = new System.Drawing.Point(192, 336);
			this.btnMergeImport.Name = "btnMergeImport";
			this.btnMergeImport.Size = new System.Drawing.Size(104, 23);
			this.btnMergeImport.TabIndex = 13;
			this.btnMergeImport.Text = "Merged import";
			this.btnMergeImport.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.tip.SetToolTip(this.btnMergeImport, "Import a backup file, merging it with the data currently loaded into Gatherbook.");
			this.btnMergeImport.Click += new System.EventHandler(this.MergeImportClick);
			// 
			// cmGather
			// 
			this.cmGather.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.cmGatherDelete,
																					 this.cmGatherCount});
			this.cmGather.Popup += new System.EventHandler(this.CmGatherPopup);
			// 
			// btnMerge
			// 
			this.btnMerge.Enabled = false;
			this.btnMerge.Image = ((System.Drawing.Image)(resources.GetObject("btnMerge.Image")));
			this.btnMerge.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnMerge.Location = new System.Drawing.Point(8, 40);
			this.btnMerge.Name = "btnMerge";
			this.btnMerge.Size = new System.Drawing.Size(96, 23);
			this.btnMerge.TabIndex = 8;
			this.btnMerge.Text = "Merged load";
			this.btnMerge.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.tip.SetToolTip(this.btnMerge, "Load the WoW data file, combining it with the data currently loaded into Gatherbook.");
			this.btnMerge.Click += new System.EventHandler(this.MergeClick);
			// 
			// cmGatherCount
			// 
			this.cmGatherCount.Index = 1;
			this.cmGatherCount.Text = "Change item &count";
			this.cmGatherCount.Click += new System.EventHandler(this.CmGatherCountClick);
			// 
			// btnImport
			// 
			this.btnImport.Image = ((System.Drawing.Image)(resources.GetObject("btnImport.Image")));
			this.btnImport.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnImport.Location = new System.Drawing.Point(104, 336);
			this.btnImport.Name = "btnImport";
			this.btnImport.Size = new System.Drawing.Size(88, 23);
			this.btnImport.TabIndex = 6;
			this.btnImport.Text = "Import data";
			this.btnImport.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.tip.SetToolTip(this.btnImport, "Import the data in a backup file, overwriting the data currently loaded into Gatherbook.");
			this.btnImport.Click += new System.EventHandler(this.ImportClick);
			// 
			// txtFile
			// 
			this.txtFile.Location = new System.Drawing.Point(8, 16);
			this.txtFile.Name = "txtFile";
			this.txtFile.Size = new System.Drawing.Size(104, 21);
			this.txtFile.TabIndex = 0;
			this.txtFile.Text = "";
			this.txtFile.TextChanged += new System.EventHandler(this.FileTextChanged);
			// 
			// btnClear
			// 
			this.btnClear.Enabled = false;
			this.btnClear.Image = ((System.Drawing.Image)(resources.GetObject("btnClear.Image")));
			this.btnClear.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnClear.Location = new System.Drawing.Point(296, 336);
			this.btnClear.Name = "btnClear";
			this.btnClear.Size = new System.Drawing.Size(80, 23);
			this.btnClear.TabIndex = 7;
			this.btnClear.Text = "Clear data";
			this.btnClear.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.tip.SetToolTip(this.btnClear, "Wipe out all the information currently loaded into Gatherbook.");
			this.btnClear.Click += new System.EventHandler(this.ClearClick);
			// 
			// tvGather
			// 
			this.tvGather.ContextMenu = this.cmGather;
			this.tvGather.ImageIndex = -1;
			this.tvGather.Location = new System.Drawing.Point(8, 72);
			this.tvGather.Name = "tvGather";
			this.tvGather.PathSeparator = "";
			this.tvGather.SelectedImageIndex = -1;
			this.tvGather.Size = new System.Drawing.Size(160, 144);
			this.tvGather.TabIndex = 9;
			this.tvGather.MouseDown += new System.Windows.Forms.MouseEventHandler(this.TvGatherMouseDown);
			this.tvGather.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.TvGatherAfterSelect);
			// 
			// btnSave
			// 
			this.btnSave.Enabled = false;
			this.btnSave.Image = ((System.Drawing.Image)(resources.GetObject("btnSave.Image")));
			this.btnSave.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnSave.Location = new System.Drawing.Point(176, 40);
			this.btnSave.Name = "btnSave";
			this.btnSave.Size = new System.Drawing.Size(72, 23);
			this.btnSave.TabIndex = 3;
			this.btnSave.Text = "Save file";
			this.btnSave.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.tip.SetToolTip(this.btnSave, "Save currently loaded data back into WoW data file.");
			this.btnSave.Click += new System.EventHandler(this.SaveClick);
			// 
			// dlgImport
			// 
			this.dlgImport.Filter = "Tab Delimited Files (*.tsv)|*.tsv|All Files (*.*)|*.*";
			this.dlgImport.Title = "Open and load a backup file";
			// 
			// btnBrowse
			// 
			this.btnBrowse.Font = new System.Drawing.Font("Tahoma", 13F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.World);
			this.btnBrowse.Location = new System.Drawing.Point(112, 16);
			this.btnBrowse.Name = "btnBrowse";
			this.btnBrowse.Size = new System.Drawing.Size(32, 24);
			this.btnBrowse.TabIndex = 1;
			this.btnBrowse.Text = "...";
			this.tip.SetToolTip(this.btnBrowse, "Browse for your WoW data file.");
			this.btnBrowse.Click += new System.EventHandler(this.BrowseClick);
			// 
			// pbMap
			// 
			this.pbMap.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(191)), ((System.Byte)(152)), ((System.Byte)(65)));
			this.pbMap.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pbMap.Image = ((System.Drawing.Image)(resources.GetObject("pbMap.Image")));
			this.pbMap.Location = new System.Drawing.Point(176, 72);
			this.pbMap.Name = "pbMap";
			this.pbMap.Size = new System.Drawing.Size(390, 260);
			this.pbMap.TabIndex = 10;
			this.pbMap.TabStop = false;
			this.tip.SetToolTip(this.pbMap, "Double click me to zoom out.");
			this.pbMap.DoubleClick += new System.EventHandler(this.PbMapDoubleClick);
			// 
			// dlgBackup
			// 
			this.dlgBackup.DefaultExt = "tsv";
			this.dlgBackup.FileName = "GathererBackup.tsv";
			this.dlgBackup.Filter = "Tab Delimited Files (*.tsv)|*.tsv|All Files (*.*)|*.*";
			this.dlgBackup.Title = "Create a backup file";
			// 
			// dlgOpen
			// 
			this.dlgOpen.Filter = "Saved Variables (SavedVariables.lua)|SavedVariables.lua|Lua Files (*.lua)|*.lua|All Files (*.*)|*.*";
			this.dlgOpen.Title = "Locate SavedVaiables file";
			// 
			// lblLocate
			// 
			this.lblLocate.Location = new System.Drawing.Point(8, 0);
			this.lblLocate.Name = "lblLocate";
			this.lblLocate.Size = new System.Drawing.Size(200, 16);
			this.lblLocate.TabIndex = 2;
			this.lblLocate.Text = "Locate your savedvariables.lua file:";
			// 
			// btnBackup
			// 
			this.btnBackup.Enabled = false;
			this.btnBackup.Image = ((System.Drawing.Image)(resources.GetObject("btnBackup.Image")));
			this.btnBackup.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnBackup.Location = new System.Drawing.Point(8, 336);
			this.btnBackup.Name = "btnBackup";
			this.btnBackup.Size = new System.Drawing.Size(96, 23);
			this.btnBackup.TabIndex = 5;
			this.btnBackup.Text = "Backup data";
			this.btnBackup.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.tip.SetToolTip(this.btnBackup, "Save the data currently loaded in Gatherbook to a backup file on disk.");
			this.btnBackup.Click += new System.EventHandler(this.BackupClick);
			// 
			// btnLoad
			// 
			this.btnLoad.Enabled = false;
			this.btnLoad.Image = ((System.Drawing.Image)(resources.GetObject("btnLoad.Image")));
			this.btnLoad.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnLoad.Location = new System.Drawing.Point(104, 40);
			this.btnLoad.Name = "btnLoad";
			this.btnLoad.Size = new System.Drawing.Size(72, 23);
			this.btnLoad.TabIndex = 2;
			this.btnLoad.Text = "Load file";
			this.btnLoad.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.tip.SetToolTip(this.btnLoad, "Load the WoW datafile contents into Gatherbook");
			this.btnLoad.Click += new System.EventHandler(this.LoadClick);
			// 
			// MainForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.ClientSize = new System.Drawing.Size(624, 366);
			this.Controls.Add(this.btnMergeImport);
			this.Controls.Add(this.txtGatherInfo);
			this.Controls.Add(this.pbMap);
			this.Controls.Add(this.tvGather);
			this.Controls.Add(this.btnMerge);
			this.Controls.Add(this.btnClear);
			this.Controls.Add(this.btnSave);
			this.Controls.Add(this.btnLoad);
			this.Controls.Add(this.btnImport);
			this.Controls.Add(this.btnBackup);
			this.Controls.Add(this.lblLocate);
			this.Controls.Add(this.btnBrowse);
			this.Controls.Add(this.txtFile);
			this.Name = "MainForm";
			this.Text = "Gatherbook";
			this.Resize += new System.EventHandler(this.MainFormResize);
			this.Load += new System.EventHandler(this.MainFormLoad);
			this.ResumeLayout(false);
		}
		#endregion
		
		#region "Form Layout"
		/// <summary>
		/// Builds the map tables, the zone names and the empty stores before any button can reach
		/// buildTable or activateItem, then sizes the controls to the window.
		/// </summary>
		private void MainFormLoad(object sender, System.EventArgs e)
		{
			setupMapInfo();
			initMergeData();
			FormLayout();
		}

		private void MainFormResize(object sender, System.EventArgs e)
		{
			FormLayout();
		}

		private void GatherTextChanged(object sender, EventArgs e)
		{
			DisenableButtons();
		}

		private void FileTextChanged(object sender, EventArgs e)
		{
			DisenableButtons();
		}

		private void BrowseClick(object sender, EventArgs e)
		{
			if (dlgOpen.ShowDialog() == DialogResult.OK)
			{
				txtFile.Text = dlgOpen.FileName;
				// The dialog returns a full path, so Path.GetDirectoryName gives its folder.
				// That folder becomes the start folder of the other dialogs.
				globalLastDir = Path.GetDirectoryName(dlgOpen.FileName);
				dlgOpen.InitialDirectory = globalLastDir;
			}

		}

		/// <summary>
		/// init true discards the current data before reading. The path is then recorded as the
		/// saved source, which keeps isModified false until something changes.
		/// </summary>
		private void LoadClick(object sender, EventArgs e)
		{
			luaLoad(txtFile.Text,true,true);
			buildTable();
			savedVarFile = txtFile.Text;
			dataIsSavedVar = true;
			DisenableButtons();
		}

		/// <summary>
		/// Only a successful write marks the data as matching the file; on failure luaSave has
		/// already shown the error and the flags stay as they were.
		/// </summary>
		private void SaveClick(object sender, EventArgs e)
		{
			if (luaSave(txtFile.Text))
			{
				savedVarFile = txtFile.Text;
				dataIsSavedVar = true;
				DisenableButtons();
				alert("NOTE: This new data will not be integrated into the save file\r\n"+
								"until you have logged in and out of WoW at least once.\r\n\r\n"+
								"This is important to understand because if you \"Load file\",\r\n"+
								"then the data that will be loaded will be the old data until\r\n"+
								"you login and out at least once.");
			}
		}

		private void BackupClick(object sender, EventArgs e)
		{
			DateTime d = DateTime.Now;
			// Suggests a name stamped with the current date and time in the yyyy-MM-dd_hhmm
			// pattern.
			dlgBackup.FileName = "GathererBackup_" + d.ToString("yyyy-MM-dd_hhmm") + ".tsv";
			// Seeds the folder only on first use; afterwards the dialog keeps the folder of its
			// own last pick.
			if (globalLastDir != null && dlgBackup.InitialDirectory == "")
				dlgBackup.InitialDirectory = globalLastDir;

			if (dlgBackup.ShowDialog() == DialogResult.OK)
			{
				String fname = dlgBackup.FileName;
				globalLastDir = Path.GetDirectoryName(fname);
				dlgBackup.InitialDirectory = globalLastDir;

				try
				{
					// StreamWriter(path) replaces any existing file; using disposes the writer
					// even when Write throws, and the catch then reports the failure.
					using (StreamWriter sw = new StreamWriter(fname))
					{
						String sToWriteOut = genBackupFile(allMergeData);
						sw.Write(sToWriteOut);
						MessageBox.Show("Backup to file " + fname + " completed","Message",MessageBoxButtons.OK);
					}
				}
				catch (Exception x)
				{
					MessageBox.Show("Backup couldn't be written\r\n"+
													"Please ensure you have access to the file\r\n"+x.ToString(),
													"Backup error",MessageBoxButtons.OK);
				}
			}
		}

		/// <summary>
		/// Full import: backupLoad empties the stores first, and since the data now comes from a
		/// backup it no longer matches the saved-variables file.
		/// </summary>
		private void ImportClick(object sender, EventArgs e)
		{
			if (globalLastDir != null && dlgImport.InitialDirectory == "")
				dlgImport.InitialDirectory = globalLastDir;

			if (dlgImport.ShowDialog() == DialogResult.OK)
			{
				String fname = dlgImport.FileName;
				globalLastDir = Path.GetDirectoryName(fname);
				dlgImport.InitialDirectory = globalLastDir;
					
				backupLoad(fname,true,true);
				buildTable();
				dataIsSavedVar = false;
				DisenableButtons();
			}

		}

		/// <summary>
		/// Merged import keeps the current data, so a record within distFrom 0.5 of an existing
		/// record with the same continent, zone and name is merged into it instead of being added.
		/// </summary>
		private void MergeImportClick(object sender, EventArgs e)
		{
			if (globalLastDir != null && dlgImport.InitialDirectory == "")
				dlgImport.InitialDirectory = globalLastDir;

			if (dlgImport.ShowDialog() == DialogResult.OK)
			{
				String fname = dlgImport.FileName;
				globalLastDir = Path.GetDirectoryName(fname);
				dlgImport.InitialDirectory = globalLastDir;
					
				backupLoad(fname,false,false);
				buildTable();
				dataIsSavedVar = false;
				DisenableButtons();
			}

		}

		/// <summary>
		/// Replaces both stores with empty ones. The tree then becomes empty, and DisenableButtons
		/// turns off Save, Merge, Backup and Clear.
		/// </summary>
		private void ClearClick(object sender, EventArgs e)
		{
			initMergeData();
			buildTable();
			dataIsSavedVar = false;
			DisenableButtons();
		}

		/// <summary>
		/// Adds the file's records onto the current data; the result no longer matches any one
		/// file, so dataIsSavedVar is cleared.
		/// </summary>
		private void MergeClick(object sender, EventArgs e)
		{
			luaLoad(txtFile.Text,false,false); // Don't call init, add up
			buildTable();
			dataIsSavedVar = false;
			DisenableButtons();
		}

		/// <summary>
		/// The marker's Tag was set by addMarker, and its node leads back into the tree, so
		/// clicking a marker selects that record and redraws the map and info box for it.
		/// </summary>
		private void MarkerClick(object sender, EventArgs e)
		{
			PictureBox pb = (PictureBox)sender;
			GatherPos gp = (GatherPos)pb.Tag;
			tvGather.SelectedNode = gp.node;
			activateItem();
		}

		/// <summary>
		/// Stacks the controls top to bottom from a 3-pixel margin; the tree and info box take
		/// whatever width and height the fixed-size map and buttons leave over.
		/// </summary>
		private void FormLayout()
		{
			int margin = 3;

			lblLocate.Top = margin;
			lblLocate.Left = margin;
			txtFile.Top = lblLocate.Top + lblLocate.Height + margin;
			txtFile.Left = margin;
			// With a 624-pixel client width and the 32-pixel browse button, this gives 624 -
			// (int)(7.5 + 32) = 585, so the button at 589 ends 3 pixels from the right edge.
			txtFile.Width = ClientSize.Width - (int)(2.5*margin + btnBrowse.Width);
			btnBrowse.Top = txtFile.Top;
			btnBrowse.Left = txtFile.Left + txtFile.Width + (int)(0.5*margin );
			btnBrowse.Height = txtFile.Height;
			btnSave.Top = txtFile.Top + txtFile.Height + margin;
			btnSave.Left = btnBrowse.Left + btnBrowse.Width - btnSave.Width;
			btnLoad.Top = btnSave.Top;
			btnLoad.Left = btnSave.Left - (btnLoad.Width + margin);
			btnMerge.Top = btnSave.Top;
			btnMerge.Left = margin;
			tvGather.Left = margin;
			tvGather.Top = btnLoad.Top + btnLoad.Height + margin;
			tvGather.Width = ClientSize.Width - (3*margin + pbMap.Width);
			// With the designer sizes the tree starts at 72, so a 366-pixel client height gives
			// 366 - (72 + 9 + 23 + 88) = 174 pixels.
			tvGather.Height = ClientSize.Height - (tvGather.Top + 3*margin + btnBackup.Height +txtGatherInfo.Height);
			pbMap.Top = tvGather.Top;
			pbMap.Left = tvGather.Left + tvGather.Width + margin;
			txtGatherInfo.Top = tvGather.Top + tvGather.Height + margin;
			txtGatherInfo.Left = margin;
			txtGatherInfo.Width = tvGather.Width;
			btnBackup.Left = margin;
			btnBackup.Top = txtGatherInfo.Top + txtGatherInfo.Height + margin;
			btnImport.Left = btnBackup.Left + btnBackup.Width + margin;
			btnImport.Top = btnBackup.Top;
			btnMergeImport.Left = btnImport.Left + btnImport.Width + margin;
			btnMergeImport.Top = btnBackup.Top;
			btnClear.Left = btnMergeImport.Left + btnMergeImport.Width + margin;
			btnClear.Top = btnBackup.Top;
		}

		/// <summary>
		/// Save and Merge need a file name and unsaved changes, Load needs only a file name, and
		/// Backup and Clear need a non-empty tree.
		/// </summary>
		private void DisenableButtons()
		{
			// An empty tree counts as no data, which includes records that are all flagged deleted
			// or lie outside the two continents that buildTable shows.
			Boolean isData = (tvGather.Nodes.Count>0);

			if (txtFile.Text != "")
			{
				btnSave.Enabled = isModified;
				btnLoad.Enabled = true;
				btnMerge.Enabled = isModified;
			}
			else
			{
				btnSave.Enabled = false;
				btnLoad.Enabled = false;
				btnMerge.Enabled = false;
			}

			// Runs after the file checks, so an empty tree overrides the Save and Merge states set
			// above.
			if (isData)
			{
				btnBackup.Enabled = true;
				btnClear.Enabled = true;
			}
			else
			{
				btnClear.Enabled = false;
				btnSave.Enabled = false;
				btnMerge.Enabled = false;
				btnBackup.Enabled = false;
			}

		}
		#endregion

		#region "Save & Load"

		/// <summary>
		/// Reads a tab-separated backup whose first line must equal GatherbookHeader exactly. Each
		/// later line is parsed into one reused ItemData, and when hasData is true a new ItemData
		/// built from it goes to addMergeData. Returns null after a message box when the header
		/// differs or reading throws.
		/// </summary>
		private ArrayList backupLoad(String filename, Boolean init, Boolean addUp)
		{
			// Runs before the header check, so a full import of a file with a wrong header still
			// leaves the stores empty.
			if (init)
				initMergeData();
					
			try 
			{
				ItemData id = new ItemData();
				String line;
			
				using( StreamReader sr = new StreamReader(filename))
				{
					line = sr.ReadLine();
					if (line != GatherbookHeader)
					{
						MessageBox.Show("The input data does not contain a valid header line","Message",MessageBoxButtons.OK);
						return null;
					}
			
					// Read lines from the file until the end of 
					// the file is reached.
					while ((line = sr.ReadLine()) != null) 
					{
						// When hasData is false after Parse, the line adds nothing.
						id.Parse(line);
						if (id.hasData)
							addMergeData(new ItemData(id),addUp);
					}
				}

				return allMergeData;
			}
			catch (Exception x) 
			{
				MessageBox.Show("File couldn't be read\r\nPlease specify the correct file\r\n"+x.ToString(),"Load error",MessageBoxButtons.OK);
			}

			return null;
		}

		/// <summary>
		/// Scans only the first GatherItems table, tracking brace depth: 1 inside GatherItems, 2 in
		/// a continent, 3 in a zone, 4 in a name and 5 inside one record. For example, the lines
		/// [1] = {, [5] = {, [name] = {, [1] = { take depth from 1 to 5, and each closing brace
		/// steps it back by one.
		/// </summary>
		private ArrayList luaLoad(String filename, Boolean init, Boolean addUp)
		{
			// Invariant format makes integer keys parse the same under any system locale.
			NumberFormatInfo nfi = NumberFormatInfo.InvariantInfo;

			if (init)
				initMergeData();
			
			try 
			{
				String line;
				Boolean inSection = false;
				Boolean sectionDone = false;
				int depth = 0;
				ItemData id;

				// keyval needs leading whitespace and captures the text between the first [ and ],
				// so a quoted key keeps its quotes. end matches a lone closing brace that may be
				// followed by a comma or semicolon.
				Regex blank  = new Regex(@"^\s*$");
				Regex keyval = new Regex(@"^\s+\[([^]]+)\]\s*=\s*(.+)$", RegexOptions.Compiled );
				Regex end    = new Regex(@"^\s*}[,;]?$", RegexOptions.Compiled );

				using( StreamReader sr = new StreamReader(filename))
				{
					// Read lines from the file until the end of 
					// the file is reached.
					id = new ItemData();
					while ((line = sr.ReadLine()) != null) 
					{
						// Skip blank lines entirely.
						if (blank.IsMatch(line))  
							continue;

						// Inside the GatherItems table: track the nesting depth and collect the item values.
						// Having left the table, we ignore the rest of the file.
						if (inSection)
						{
							Match m = keyval.Match(line);
							if (m.Success)
							{
								String key = m.Groups[1].ToString();
								String val = m.Groups[2].ToString();
								// The key of a table that opens at depth 1, 2 or 3 is stored as
								// continent, zone or name; keys that open at depth 4 are only
								// counted.
								if (val == "{")
								{
									try 
									{ 
										switch (depth) 
										{
											case 1: id.continent = int.Parse(key,nfi);
												break;
											case 2: id.zone = int.Parse(key,nfi);
												break;
											case 3: id.name = key;
												break;
										} 
									}
									catch (Exception x) 
									{ MessageBox.Show("Couldn't parse key at level " + depth + ":\r\n'" + key + "'\r\n" + x.ToString(), "Load error", MessageBoxButtons.OK); }
									// Depth rises even when the key fails to parse, keeping it in
									// step with the closing braces that follow.
									depth++;
								}
								else
								{
									// Plain key/value lines are fed to addKV only inside a record,
									// and are ignored at other depths.
									if (depth == 5)	// this should really only trigger for normal vals
									{
										try { id.addKV(key,val); }
										catch (Exception x) 
										{ MessageBox.Show("Couldn't parse val at level " + depth + ":\r\n'" + key + "' / '" + val + "'\r\n" + x.ToString(), "Load error", MessageBoxButtons.OK); }
									}
								}
							}
							else
							{
								Match me = end.Match(line);
								if (me.Success)
								{
									if (depth == 5)		// N.B. this comes before 'depth--'
									{
										// A brace closing at depth 5 ends one record: a new
										// ItemData built from id is stored, and id is cleaned so
										// the next record starts empty.
										if (id.hasData) 
											addMergeData(new ItemData(id),addUp);
										id.Clean();
									}
									else if (depth == 1)
									{
										// Leaving GatherItems sets sectionDone, so any later
										// GatherItems = { line is ignored and only the first such
										// table is loaded.
										inSection = false;
										sectionDone = true;
									}

									depth--;
								}
							}
						}
						else
						{
							// The opening line must match exactly, with no leading space and no
							// trailing text.
							if (!sectionDone && line == "GatherItems = {")
							{
								depth = 1;
								inSection = true;
							}
						}
					}
				}
				// Returns a new list holding the same record references, not the live store.
				return new ArrayList(allMergeData);
			}
			catch (Exception x) 
			{
				MessageBox.Show("File couldn't be read\r\nPlease specify the correct file\r\n"+x.ToString(),"Load error",MessageBoxButtons.OK);
			}
			return null;
		}

		/// <summary>
		/// The StreamWriter is opened with append set to true, so the generated Lua text goes after
		/// whatever the file already holds. Returns whether the write succeeded, after showing any
		/// error.
		/// </summary>
		private Boolean luaSave(String filename)
		{
			try 
			{
				String sToWriteOut = genLuaFile(allMergeData);

				using (StreamWriter sw = new StreamWriter(filename,true))
				{
					sw.Write(sToWriteOut);
				}

				return true;
			}
			catch (Exception x)
			{
				MessageBox.Show("File couldn't be saved\r\n"+
												"Please check you have the correct permissions\r\n"+x.ToString(),
												"Save error",MessageBoxButtons.OK);
			}

			return false;
		}

		/// <summary>
		/// Emits the header, then one CRLF-ended line per non-deleted record from item.ToString, in
		/// allMergeData order.
		/// </summary>
		private String genBackupFile(ArrayList items)
		{
			if (items != null && items.Count > 0)
			{
				StringBuilder sb = new StringBuilder();

				// A null or empty list yields an empty string with no header at all.
				sb.Append(GatherbookHeader + "\r\n");

				IEnumerator myEnumerator = items.GetEnumerator();
				while ( myEnumerator.MoveNext() )
				{
					ItemData item = (ItemData)myEnumerator.Current;
					if (!item.deleted)
						sb.Append(item.ToString() + "\r\n");
				}
			return sb.ToString();
			}

			return "";
		}

		/// <summary>
		/// Starts with an empty GatherItems assignment, then appends GetLua text for each
		/// non-deleted record; one scratch ItemData is filled by setTo for each record in turn.
		/// </summary>
		private String genLuaFile(ArrayList items)
		{
			ItemData id = new ItemData(); 

			if (items != null && items.Count > 0)
			{
				StringBuilder sb = new StringBuilder();
				sb.Append("GatherItems = {};\n");

				IEnumerator myEnumerator = items.GetEnumerator();
				while ( myEnumerator.MoveNext() )
				{
					id.setTo((ItemData)myEnumerator.Current);
					if (!id.deleted)
						sb.Append(id.GetLua());
				}
			return sb.ToString();
			}

			return "";
		}
		#endregion

		#region "Utility stuff"
		/// <summary>
		/// Rebuilds the whole tree from mergeData for continents 1 and 2 only. Each node gets a
		/// GatherPos tag whose depth matches the node: continent, zone, name, then one leaf per
		/// record labelled "x, y".
		/// </summary>
		private void buildTable()
		{
			tvGather.BeginUpdate();

			// clear out the current set
			tvGather.Nodes.Clear();

			TreeNode tv_Continent = null;
			TreeNode tv_Zone = null;
			TreeNode tv_Gatherable = null;

			// Have a go at organizing primary into continents, secondary into zones
			for (int c = 1; c <= 2; c++)
			{
				tv_Continent = new TreeNode(zoneText[c][0]);			// create a top level node for the continent
				tv_Continent.Tag = new GatherPos(c,tv_Continent);

				tv_Zone=null;
				// Zone 0 is the continent itself, so the zone loop starts at 1 and the row length
				// sets how many zones are listed.
				for (int z = 1; z < zoneText[c].Length; z++)
				{
					tv_Zone = new TreeNode(zoneText[c][z]);		// add a tree node for each zone of this continent
					tv_Zone.Tag = new GatherPos(c,z,tv_Zone);

					// Loop for each item
					IDictionaryEnumerator myEnumerator = mergeData[c][z].GetEnumerator();
					tv_Gatherable=null;
					while ( myEnumerator.MoveNext() )
					{
						String name = (String) myEnumerator.Key;
						ArrayList al= (ArrayList) myEnumerator.Value;

						tv_Gatherable = new TreeNode(name);
						tv_Gatherable.Tag = new GatherPos(c,z,name,tv_Gatherable);
						TreeNode tv_leaves = null;
						for (int d=0 ; d < al.Count ; d++)
						{
							// loop to add sub nodes
							ItemData dta = (ItemData) al[d];
							if (dta.deleted)
								continue;
							tv_leaves = new TreeNode(dta.x + ", " + dta.y);
							tv_leaves.Tag = new GatherPos(c,z,name,dta,tv_leaves);
							tv_Gatherable.Nodes.Add(tv_leaves);
						}

						// Names whose records are all deleted are left out, and the checks below
						// drop empty zones and continents the same way.
						if (tv_Gatherable.Nodes.Count > 0)
							tv_Zone.Nodes.Add(tv_Gatherable);
					}

					if (tv_Zone.Nodes.Count > 0)
						tv_Continent.Nodes.Add(tv_Zone);
				}

				if (tv_Continent.Nodes.Count > 0)
					tvGather.Nodes.Add(tv_Continent);
			}

			tvGather.EndUpdate();
		}

		/// <summary>
		/// Clear the marker points on the map image
		/// </summary>
		private void clearMarkers()
		{
			// Hides every marker and rewinds the pool, so the next addMarker starts again at
			// marker 0.
			for (int i=0; i < pbMarker.Length ; i++)
				pbMarker[i].Visible = false;
			pbMarkerCur = 0;
		}

		/// <summary>
		/// Takes the next free marker from the 250-marker pool; once all are used, further calls
		/// return without showing anything.
		/// </summary>
		private void addMarker(GatherPos gp)
		{
			if (pbMarkerCur >= pbMarker.Length) 
				return;
			// x and y are treated as percentages of the map size: on the 390-pixel-wide map, x =
			// 25 gives (int)(390*25/100) = 97.
			int x = (int) (pbMap.Width*gp.item.x / 100 );
			int y = (int) (pbMap.Height*gp.item.y / 100 );

			pbMarker[pbMarkerCur].Visible = false;
			// Subtracting 3 puts the centre pixel of the 7-pixel marker on the computed point.
			pbMarker[pbMarkerCur].Left = pbMap.Left + x - 3;
			pbMarker[pbMarkerCur].Top = pbMap.Top  + y - 3;
			pbMarker[pbMarkerCur].Tag = gp;
			pbMarker[pbMarkerCur].Visible = true;
			// The marker's tooltip and its Tag both refer to the same record, which the context
			// menu handlers later read from the Tag.
			tip.SetToolTip(pbMarker[pbMarkerCur],gp.item.Describe());
			pbMarkerCur++;
		}

		/// <summary>
		/// Walks down from the node and places one marker per record leaf; leaves past the 250th
		/// are dropped by addMarker.
		/// </summary>
		private void showAllSubnodes(TreeNode node)
		{
			GatherPos gp = (GatherPos) node.Tag;
			if (gp.item != null)
			{
				this.addMarker(gp);
			}
			else
			{
				foreach(TreeNode tn in node.Nodes)
					this.showAllSubnodes(tn);			// recurse a notch deeper
			}
		}
		#endregion


		#region "Global Variables and Setup"
		/// <summary>
		/// Replaces both stores with new empty ones: 5 continents, each with 50 empty zone
		/// Hashtables.
		/// </summary>
		private void initMergeData()
		{
			allMergeData = new ArrayList();
			mergeData = new Hashtable[5][];
			for (int c=0 ; c < 5 ; c++)
			{
				mergeData[c] = new Hashtable[50];
				for (int i=0 ; i < 50 ; i++)
					mergeData[c][i] = new Hashtable();
			}
		}

		/// <summary>
		/// Shows the selected node. A record leaf gets one marker and its description; any other
		/// node gets its continent and zone numbers, plus markers for all records under it when
		/// zone is above 0.
		/// </summary>
		private void activateItem()
		{
			NumberFormatInfo nfi = NumberFormatInfo.InvariantInfo;

			if (tvGather.SelectedNode == null)
				return;

			GatherPos gp = (GatherPos) tvGather.SelectedNode.Tag;

			if (gp.item != null)
			{
				this.clearMarkers();
				this.addMarker(gp);
				txtGatherInfo.Text = gp.item.Describe();
			}
			else
			{
				this.clearMarkers();
				if (gp.zone > 0)
					showAllSubnodes(tvGather.SelectedNode);
				txtGatherInfo.Text = String.Format(nfi,"Continent: {0:d}, Zone: {1:d}",gp.continent,gp.zone);
			}

			// Continent 0 shows the world map; otherwise the map comes from the node's continent
			// and zone, and index 0 of each row holds the continent map.
			if (gp.continent == 0)
				pbMap.Image = zoneMaps[0][0];
			else
				pbMap.Image = zoneMaps[gp.continent][gp.zone];
		}

		/// <summary>
		/// Continent must be below 5 and zone below 50, or the array indexing throws. A new name
		/// gets its own list in that zone's Hashtable.
		/// </summary>
		private void addMergeData(ItemData id,Boolean addUp)
		{
			ArrayList al = (ArrayList) mergeData[id.continent][id.zone][id.name];
			if (al == null)
			{
				al = new ArrayList();
				mergeData[id.continent][id.zone][id.name] = al;
			}

			IEnumerator myEnumerator = al.GetEnumerator();
			while ( myEnumerator.MoveNext() )
			{
				ItemData id2 = (ItemData) myEnumerator.Current;
				double dist = id2.distFrom(id);
				// A record within 0.5 of an existing one, by distFrom, is folded into it with
				// merge and is not added to allMergeData; otherwise it joins both stores.
				if (dist < 0.5)
				{				
					id2.merge(id,addUp);
					return;
				}
			}
			
			al.Add(id);
			allMergeData.Add(id); // add to the flat list,too
		}

			// Helper function
		private void alert(String message)
		{
			MessageBox.Show(message,"Alert:",MessageBoxButtons.OK);
		}

		#endregion
		#region "Main Form Stuff"
		private void TvGatherAfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			// if they select another item in the tree, zap the cmGather  stuff and re-create it at need
			cmGatherNode = null;
			cmGatherPos = null;
			this.activateItem();
		}
		#endregion

		#region "Map"
		/// <summary>
		/// Looks the bitmap up by name in the assembly's Maps resources; a missing map raises an
		/// alert and returns null.
		/// </summary>
		private Bitmap getMap(String mapName)
		{
			ResourceManager r = new ResourceManager("Maps",GetType ().Assembly);
			Bitmap map = (Bitmap) r.GetObject(mapName);
			if (map == null) alert("Can't load map " + mapName);
			return map;
		}
		#endregion

		/// <summary>
		/// zoneMaps and zoneText share indices, so a zone added to one must be added at the same
		/// position in the other.
		/// </summary>
		private void setupMapInfo()
		{
			zoneMaps = new Bitmap[3][];
			zoneMaps[0] = new Bitmap[1];
			zoneMaps[1] = new Bitmap[22];
			zoneMaps[2] = new Bitmap[26];

			// World
			zoneMaps[0][0] = getMap("World");

			// Kalimdor
			zoneMaps[1][0] = getMap("Kalimdor");
			zoneMaps[1][1] = getMap("Ashenvale");
			zoneMaps[1][2] = getMap("Aszhara");
			zoneMaps[1][3] = getMap("Darkshore");
			zoneMaps[1][4] = getMap("Darnassus");
			zoneMaps[1][5] = getMap("Desolace");
			zoneMaps[1][6] = getMap("Durotar");
			zoneMaps[1][7] = getMap("Dustwallow");
			zoneMaps[1][8] = getMap("Felwood");
			zoneMaps[1][9] = getMap("Feralas");
			zoneMaps[1][10] = getMap("Moonglade");
			zoneMaps[1][11] = getMap("Mulgore");
			zoneMaps[1][12] = getMap("Orgrimmar");
			zoneMaps[1][13] = getMap("Silithus");
			zoneMaps[1][14] = getMap("StonetalonMountains");
			zoneMaps[1][15] = getMap("Tanaris");
			zoneMaps[1][16] = getMap("Teldrassil");
			zoneMaps[1][17] = getMap("Barrens");
			zoneMaps[1][18] = getMap("ThousandNeedles");
			zoneMaps[1][19] = getMap("ThunderBluff");
			zoneMaps[1][20] = getMap("UngoroCrater");
			zoneMaps[1][21] = getMap("Winterspring");

			// Eastern Kingdoms
			zoneMaps[2][0] = getMap("Azeroth");
			zoneMaps[2][1] = getMap("Alterac");
			zoneMaps[2][2] = getMap("Arathi");
			zoneMaps[2][3] = getMap("Badlands");
			zoneMaps[2][4] = getMap("BlastedLands");
			zoneMaps[2][5] = getMap("BurningSteppes");
			zoneMaps[2][6] = getMap("DeadwindPass");
			zoneMaps[2][7] = getMap("DunMorogh");
			zoneMaps[2][8] = getMap("Duskwood");
			zoneMaps[2][9] = getMap("EasternPlaguelands");
			zoneMaps[2][10] = getMap("Elwynn");
			zoneMaps[2][11] = getMap("Hilsbrad");
			zoneMaps[2][12] = getMap("Ironforge");
			zoneMaps[2][13] = getMap("LochModan");
			zoneMaps[2][14] = getMap("Redridge");
			zoneMaps[2][15] = getMap("SearingGorge");
			zoneMaps[2][16] = getMap("Silverpine");
			zoneMaps[2][17] = getMap("Stormwind");
			zoneMaps[2][18] = getMap("Stranglethorn");
			zoneMaps[2][19] = getMap("SwampOfSorrows");
			zoneMaps[2][20] = getMap("Hinterlands");
			zoneMaps[2][21] = getMap("Tirisfal");
			zoneMaps[2][22] = getMap("Undercity");
			zoneMaps[2][23] = getMap("WesternPlaguelands");
			zoneMaps[2][24] = getMap("Westfall");
			zoneMaps[2][25] = getMap("Wetlands");

			// Row 0 of zoneText stays null, and only rows 1 and 2 are read.
			zoneText = new String[3][];
			zoneText[1] = new String[22];
			zoneText[2] = new String[26];

			// Kalimdor
			zoneText[1][0] = "Kalimdor";
			zoneText[1][1] = "Ashenvale";
			zoneText[1][2] = "Azshara";
			zoneText[1][3] = "Darkshore";
			zoneText[1][4] = "Darnassus";
			zoneText[1][5] = "Desolace";
			zoneText[1][6] = "Durotar";
			zoneText[1][7] = "Dustwallow Marsh";
			zoneText[1][8] = "Felwood";
			zoneText[1][9] = "Feralas";
			zoneText[1][10] = "Moonglade";
			zoneText[1][11] = "Mulgore";
			zoneText[1][12] = "Orgrimmar";
			zoneText[1][13] = "Silithus";
			zoneText[1][14] = "Stonetalon Mountains";
			zoneText[1][15] = "Tanaris";
			zoneText[1][16] = "Teldrassil";
			zoneText[1][17] = "The Barrens";
			zoneText[1][18] = "Thousand Needles";
			zoneText[1][19] = "Thunder Bluff";
			zoneText[1][20] = "Un'Goro Crater";
			zoneText[1][21] = "Winterspring";

			// EASTERN 
			zoneText[2][0] = "Eastern Kingdoms";
			zoneText[2][1] = "Alterac Mountains";
			zoneText[2][2] = "Arathi Highlands";
			zoneText[2][3] = "Badlands";
			zoneText[2][4] = "Blasted Lands";
			zoneText[2][5] = "Burning Steppes";
			zoneText[2][6] = "Deadwind Pass";
			zoneText[2][7] = "Dun Morogh";
			zoneText[2][8] = "Duskwood";
			zoneText[2][9] = "Eastern Plaguelands";
			zoneText[2][10] = "Elwynn Forest";
			zoneText[2][11] = "Hillsbrad Foothills";
			zoneText[2][12] = "Ironforge";
			zoneText[2][13] = "Loch Modan";
			zoneText[2][14] = "Redridge Mountains";
			zoneText[2][15] = "Searing Gorge";
			zoneText[2][16] = "Silverpine Forest";
			zoneText[2][17] = "Stormwind City";
			zoneText[2][18] = "Stranglethorn Vale";
			zoneText[2][19] = "Swamp of Sorrows";
			zoneText[2][20] = "The Hinterlands";
			zoneText[2][21] = "Tirisfal Glades";
			zoneText[2][22] = "Undercity";
			zoneText[2][23] = "Western Plaguelands";
			zoneText[2][24] = "Westfall";
			zoneText[2][25] = "Wetlands";
		}

		/// <summary>
		///  Enables the count entry only when the menu refers to a single item
		/// </summary>
		private void CmGatherPopup(object sender, EventArgs e)
		{
			// When the menu opens over empty tree space, cmGatherPos is null and the Count item
			// keeps whatever state the previous popup left.
			if (cmGather.SourceControl == tvGather) 
			{	// context menu has been opened on treeview tvGather
				if (this.cmGatherPos != null)
				{	// and the last click event denotes 
					if (this.cmGatherPos.item != null)
					{
						cmGatherCount.Enabled = true;
					}
					else
					{
						cmGatherCount.Enabled = false;
					}
				}
			}
			else
			{	// context menu has been opened on pictureBox marker
				// Markers are only placed for record leaves, so changing the count is offered
				// whenever the menu opens on one.
				cmGatherCount.Enabled = true;
			}
		}

		/// <summary>
		/// Edits the count of the right-clicked record in a CountEdit dialog and writes
		/// myCount.Value back once the dialog closes.
		/// </summary>
		private void CmGatherCountClick(object sender, EventArgs e)
		{
			if (cmGather.SourceControl == tvGather) 
			{	// context menu has been opened on treeview tvGather
				if (cmGatherPos != null && cmGatherPos.item != null)
				{	// and the last click event denotes 
					CountEdit myCount = new CountEdit();
					myCount.Value = cmGatherPos.item.count;
					myCount.ShowDialog();
					cmGatherPos.item.count = myCount.Value;
					myCount.Dispose();
					// Redraws only when the edited node is also the selected one, because
					// activateItem shows only the selection.
					if (this.cmGatherNode == tvGather.SelectedNode)
						// If we've just changed the node we just pop'ed up
						this.activateItem();
					dataIsSavedVar=false;
					this.DisenableButtons();
				}
			}
			else
			{	// context menu has been opened on pictureBox marker
				PictureBox pb = (PictureBox) cmGather.SourceControl;
				GatherPos gp = (GatherPos) pb.Tag;
				if (gp != null && gp.item != null)
				{
					CountEdit myCount = new CountEdit();
					myCount.Value = gp.item.count;
					myCount.ShowDialog();
					gp.item.count = myCount.Value;
					myCount.Dispose();
					// Visible markers always belong to the selected node or the records under it,
					// so this edit always touches what is shown.
					this.activateItem();
					dataIsSavedVar=false;
					this.DisenableButtons();
				}
			}

		}

		/// <summary>
		/// Removes a node and everything under it from the tree, flagging each record leaf as
		/// deleted on the way down.
		/// </summary>
		private void pruneBranch(TreeNode node)
		{
			if (node == null) 
				return;

			GatherPos gp = (GatherPos) node.Tag;
			if (gp.item != null)
			{
				// Records are only flagged. They stay in allMergeData and mergeData, and
				// buildTable and the backup and Lua writers skip them.
				gp.item.deleted = true;
				node.Remove();
			}
			else
			{
				// The children are copied to an array first, because each recursive call removes
				// nodes from the collection being walked.
				TreeNode[] nodes = new TreeNode[node.Nodes.Count];
				node.Nodes.CopyTo(nodes,0);
				foreach(TreeNode tn in nodes)
					this.pruneBranch(tn);			// recurse a notch deeper
				node.Remove();
			}
		}

		/// <summary>
		/// Deletes the right-clicked record or branch from the tree and flags the records, then
		/// redraws and re-enables the buttons.
		/// </summary>
		private void CmGatherDeleteClick(object sender, EventArgs e)
		{
			if (cmGather.SourceControl == tvGather)
			{	// context menu has been opened on treeview tvGather
				if (this.cmGatherPos != null)
				{	// and the last click event denotes 
					if (this.cmGatherPos.item != null)
					{
						cmGatherPos.item.deleted = true;
						// cmGatherNode was set together with cmGatherPos in TvGatherMouseDown, so
						// it is set whenever cmGatherPos is.
						this.cmGatherNode.Remove();
					}
					else
					{
						this.pruneBranch(this.cmGatherNode);
					}
					this.activateItem();
					dataIsSavedVar=false;
					this.DisenableButtons();
				}
			}
			else
			{	// context menu has been opened on pictureBox marker
				PictureBox pb = (PictureBox) cmGather.SourceControl;
				GatherPos gp = (GatherPos) pb.Tag;
				if (gp != null && gp.item != null)
				{
					gp.item.deleted = true;
					gp.node.Remove();
					this.activateItem();
					dataIsSavedVar=false;
					this.DisenableButtons();
				}
			}
		}

		/// <summary>
		/// The context menu handlers act on the node under the last mouse press, not on the
		/// selected node, so that node is recorded here; a press on empty space clears both fields.
		/// </summary>
		private void TvGatherMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// the context menu might want to pop, bu we don't know whether the mouse buttons had been pressed.
			this.cmGatherNode = null;			// context menu tree node 
			this.cmGatherPos  = null;			//   gatherpos in current context
			TreeNode tn = tvGather.GetNodeAt(e.X,e.Y);
			if (tn != null) 
			{
				GatherPos gp = (GatherPos) tn.Tag;
				this.cmGatherNode = tn;			// context menu tree node
				this.cmGatherPos  = gp;			//   gatherpos in current context
			}
		}

		/// <summary>
		/// Each double-click moves the selection up one level, from record to name, zone and
		/// continent; at a top-level node there is no parent and nothing happens.
		/// </summary>
		private void PbMapDoubleClick(object sender, EventArgs e)
		{
			// zoom the map out, focus on the tree's parent node
			if (tvGather != null && tvGather.SelectedNode != null && tvGather.SelectedNode.Parent != null)
			{
				tvGather.SelectedNode = tvGather.SelectedNode.Parent;
				activateItem();
			}
		}
	}
}
