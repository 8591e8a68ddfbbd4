using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Gatherbook.Tests {
	/// <summary>
	/// Runs a MainForm as Main does, shown so that its Load handler has run, and answers each modal
	/// window it opens with the next queued answer, or closes it when none is left. The captions of
	/// those windows are kept in Shown.
	/// </summary>
	public class Harness : IDisposable {
		const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
		public MainForm Form;
		public ArrayList Shown = new ArrayList();
		// Mono's file dialogs start in the folder used last, even in a later run, so the folder
		// stays and only its files are new.
		public String Dir = Path.Combine(Path.GetTempPath(), "Gatherbook.Tests");
		Queue answers = new Queue();
		Timer timer = new Timer();

		public Harness() {
			if (Directory.Exists(Dir)) Directory.Delete(Dir, true);
			Directory.CreateDirectory(Dir);
			timer.Interval = 100;
			timer.Tick += new EventHandler(AnswerTick);
			timer.Start();
			Form = new MainForm();
			Form.Show();
		}

		void AnswerTick(object sender, EventArgs e) {
			foreach (Form f in new ArrayList(Application.OpenForms)) {
				if (f == Form || !f.Visible) continue;
				Shown.Add(f.Text);
				if (answers.Count > 0) ((Action<Form>)answers.Dequeue())(f);
				else f.Close();
			}
		}

		public void Answer(params Action<Form>[] steps) {
			foreach (Action<Form> step in steps) answers.Enqueue(step);
		}

		/// <summary>Types a path into a file dialog and accepts it.</summary>
		public static Action<Form> Pick(String path) {
			return delegate(Form f) {
				foreach (Control c in All(f))
					if (c.GetType() == typeof(ComboBox) && ((ComboBox)c).DropDownStyle == ComboBoxStyle.DropDown)
						c.Text = path;
				f.AcceptButton.PerformClick();
			};
		}

		/// <summary>Notes the count that CountEdit shows in seen[0], enters the new one and clicks OK.</summary>
		public static Action<Form> Count(int count, int[] seen) {
			return delegate(Form f) {
				foreach (Control c in All(f)) {
					if (c is NumericUpDown) {
						seen[0] = (int)((NumericUpDown)c).Value;
						((NumericUpDown)c).Value = count;
					}
				}
				foreach (Control c in All(f))
					if (c is Button) ((Button)c).PerformClick();
			};
		}

		static ArrayList All(Control parent) {
			ArrayList all = new ArrayList();
			foreach (Control c in parent.Controls) {
				all.Add(c);
				all.AddRange(All(c));
			}
			return all;
		}

		public object Call(String method, params object[] args) {
			try {
				return typeof(MainForm).GetMethod(method, Private).Invoke(Form, args);
			} catch (TargetInvocationException x) {
				throw x.InnerException;
			}
		}

		public void Click(String handler) {
			Call(handler, null, EventArgs.Empty);
		}

		public T Field<T>(String name) {
			return (T)typeof(MainForm).GetField(name, Private).GetValue(Form);
		}

		public String Write(String name, String text) {
			String path = Path.Combine(Dir, name);
			File.WriteAllText(path, text);
			return path;
		}

		/// <summary>Names the file in the box and clicks Load file.</summary>
		public void Load(String lua) {
			Field<TextBox>("txtFile").Text = Write("SavedVariables.lua", lua);
			Click("LoadClick");
		}

		/// <summary>The texts of the buttons that are on, in the order of the form's rows.</summary>
		public String Enabled() {
			ArrayList on = new ArrayList();
			foreach (String b in new String[] { "btnMerge", "btnLoad", "btnSave", "btnBackup", "btnImport", "btnMergeImport", "btnClear" })
				if (Field<Button>(b).Enabled) on.Add(Field<Button>(b).Text);
			return String.Join(", ", (String[])on.ToArray(typeof(String)));
		}

		/// <summary>One line for each spot: the path of node texts, then its count.</summary>
		public String Tree() {
			ArrayList lines = new ArrayList();
			foreach (TreeNode n in Field<TreeView>("tvGather").Nodes) Leaves(n, "", lines);
			return String.Join("\n", (String[])lines.ToArray(typeof(String)));
		}

		static void Leaves(TreeNode node, String path, ArrayList lines) {
			ItemData item = ((GatherPos)node.Tag).item;
			if (item != null) lines.Add(path + node.Text + " x" + item.count);
			foreach (TreeNode n in node.Nodes) Leaves(n, path + node.Text + " > ", lines);
		}

		public TreeNode Node(params String[] path) {
			TreeNodeCollection nodes = Field<TreeView>("tvGather").Nodes;
			TreeNode node = null;
			foreach (String text in path) {
				node = null;
				foreach (TreeNode n in nodes) if (n.Text == text) node = n;
				nodes = node.Nodes;
			}
			return node;
		}

		public TreeNode Select(params String[] path) {
			TreeNode node = Node(path);
			Field<TreeView>("tvGather").SelectedNode = node;
			return node;
		}

		public ArrayList Markers() {
			ArrayList shown = new ArrayList();
			foreach (PictureBox pb in Field<PictureBox[]>("pbMarker")) if (pb.Visible) shown.Add(pb);
			return shown;
		}

		/// <summary>
		/// Picks an entry of the context menu as opened on source: a right button press on a tree
		/// node first, as the tree sees it. ContextMenu.Show would set SourceControl, but its menu
		/// loop would block the test, so the field behind it (Mono's) is set instead.
		/// </summary>
		public void Menu(Control source, String handler) {
			if (source is TreeView) {
				TreeNode node = ((TreeView)source).SelectedNode;
				Call("TvGatherMouseDown", source, new MouseEventArgs(MouseButtons.Right, 1, node.Bounds.X + 2, node.Bounds.Y + node.Bounds.Height / 2, 0));
			}
			typeof(ContextMenu).GetField("src_control", Private).SetValue(Field<ContextMenu>("cmGather"), source);
			Click(handler);
		}

		public void Dispose() {
			timer.Dispose();
			Form.Dispose();
		}
	}
}
