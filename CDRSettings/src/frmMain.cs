/*
 * Loads an XML settings file into one in-memory XmlDocument, shows every category element as a
 * tree split on backslashes, and lists the selected category's setting children in a three-column
 * list. Every edit handler follows the same sequence: reload from disk, change the document, save
 * indented output back to the same path, then rebuild the list or tree from the document. Reads
 * and writes are wrapped in a named system-wide mutex with a one-second wait, so cooperating
 * processes never read a file while another is writing it. LoadXMLSettings sets the three shared
 * fields (document, navigator, path), and the tree and list code selects through the navigator, so
 * a successful load must come first. Main loads the default file from the common application data
 * folder before the message loop starts.
 */
using System;
using System.Threading;
using System.Globalization;
using System.ComponentModel;

//xml stuff
using System.Xml;
using System.Xml.XPath;

using System.Windows.Forms;
using System.IO;	//streams

namespace CDRSettings
{
	/// <summary>
	/// Summary description for frmMain.
	/// </summary>
	public partial class frmMain : System.Windows.Forms.Form
	{
		#region Constants
		//
		///<summary>
		///the name of the mutex that is used to prevent access collisions to the xml settings file	
		///</summary>
		public string XML_GLOBAL_MUTEX = "Global\\ScHiCkteCH_CdRxmLSeTtIngs_file";	//xml file access protection

		#endregion	//constants

		#region Fields and Properties
		//
		//main menu items
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuFile;
		private System.Windows.Forms.MenuItem menuFileOpen;
		private System.Windows.Forms.MenuItem menuQuit;
		private System.Windows.Forms.MenuItem menuItem2;
		/// <summary>
		/// PopulateCategories sets PathSeparator to a backslash, so a node's FullPath equals the
		/// name attribute of its category element, e.g. "A\B".
		/// </summary>
		private System.Windows.Forms.TreeView treeNodes;	
		/// <summary>
		/// Each row holds name, type and value in that column order. Its Tag holds the category
		/// path that the edit handlers use to find the element.
		/// </summary>
		private System.Windows.Forms.ListView listSettings;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.ColumnHeader colSetting;
		private System.Windows.Forms.ColumnHeader colType;
		private System.Windows.Forms.ColumnHeader colValue;
		private System.ComponentModel.IContainer components;
		//the xml settings file must be read and maintained in memory to prevent lost changes
		private XmlDocument		m_xmlDocSettings;		//the in-memory document
		/// <summary>
		/// Set only when the loaded document's root is CDRSettings and null otherwise.
		/// PopulateCategories and treeNodes_AfterSelect select through it.
		/// </summary>
		private XPathNavigator	m_xmlDocNavigator;		// XPath selector for the settings
		/// <summary>
		/// Assigned once the file has been read, before the root check, so it keeps the path even
		/// when the root name is wrong. Every edit handler reloads from and saves to this path.
		/// </summary>
		private string			m_strSettingsFilePath;	//the name of the settings file
		private System.Windows.Forms.MenuItem menuEdit;
		private System.Windows.Forms.MenuItem menuEditInsert;
		private System.Windows.Forms.MenuItem menuEditDelete;
		private System.Windows.Forms.MenuItem menuEditModify;
		private System.Windows.Forms.ImageList imageListFolders;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuEditNewKey;
		private System.Windows.Forms.MenuItem menuEditDeleteKey;
		private System.Windows.Forms.MenuItem menuFileSaveFormatted;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem menuFileReload;
		private System.Windows.Forms.MenuItem menuFileSaveAs;
		private System.Windows.Forms.SaveFileDialog saveFileDialog1;
		private System.Windows.Forms.MenuItem menuEditAddDefault;
		private System.Windows.Forms.MenuItem menuItem6;
		private System.Windows.Forms.ContextMenu contextEditSettings;
		private System.Windows.Forms.MenuItem menuContextEditInsert;
		private System.Windows.Forms.MenuItem menuContextEditModify;
		private System.Windows.Forms.MenuItem menuContextEditDelete;
		private System.Windows.Forms.ContextMenu contextEditKeys;
		private System.Windows.Forms.MenuItem menuEditKeysNew;
		private System.Windows.Forms.MenuItem menuEditKeysDelete;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;

		#endregion //Fields and Properties

		#region Constructors
		//
		public frmMain()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();


		}
		#endregion //Constructors

		#region Private/Interface Methods
		//
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Retrieve the culture info from the registry
		/// </summary>
		private static void SetApplicationCulture()
		{
			//I hate hard-coding this stuff
			String cult = (String)Microsoft.Win32.Registry.GetValue(
				@"HKEY_LOCAL_MACHINE\SOFTWARE\Melretra Technologies, Inc.\CDR\Language",
				"Culture","en-US");	//the registry value key
			// Registry.GetValue returns "en-US" when the value is missing but null when the key is
			// missing. The CultureInfo constructor then throws, or throws for an unknown name, and
			// the catch leaves the thread's default cultures in place.
			try
			{
				// The UI culture selects the resource set that ApplyResources reads in
				// InitializeComponent, so this must run before the form is constructed.
				System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(cult);
				System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(cult);
			}
			catch(Exception)
			{
				//if we can't find the resource for the appropriate culture then we blow off localization
			}
		}

		/// <summary>
		/// Windows Forms needs a single-threaded apartment for its common dialogs and clipboard.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			//localize the app based on registry values
			SetApplicationCulture();

			// Constructed only after SetApplicationCulture, so the localized texts and layout are
			// picked up.
			frmMain fm = new frmMain();

			//find the common application data directory
			string strCommonAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

			//the absolute path to the main settings xml file
			string file = strCommonAppData + @"\Melretra Technologies\CDR\CDRSettings.xml";

			// If loading fails (missing file, lock timeout, wrong root or parse error), the form
			// still opens with an empty tree. The user can then Open a file or add defaults.
			if(fm.LoadXMLSettings(file))
			{
				fm.PopulateCategories();
			}
			Application.Run(fm);		//start processing events
		}


		private void menuQuit_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void menuFileOpen_Click(object sender, System.EventArgs e)
		{
			openFileDialog1.DefaultExt=".xml";
			DialogResult res = openFileDialog1.ShowDialog(this);
			if(res == DialogResult.OK)
			{
				//load the new xml settings file
				if(LoadXMLSettings(openFileDialog1.FileName))
				{
					//redisplay the categories if it was successful
					PopulateCategories();
				}
			}
		}
		/// <summary>
		/// Read the xml file into XmlDocument
		/// </summary>
		/// <param name="strFilePath">operating system path to the file</param>
		/// <returns>true if successfully loaded</returns>
		public bool LoadXMLSettings(string strFilePath)
		{
			// Stays false on every early return, on a parse error, and when the root is not
			// CDRSettings.
			bool retval = false;
			try
			{
				// The old navigator and document are dropped before any check. Every failure
				// therefore leaves an empty document and a null navigator, not the previously
				// loaded data.
				m_xmlDocNavigator = null;	//destroy the old navigator
				m_xmlDocSettings = new XmlDocument();	//destroy the old xml document
				// A missing file returns before the mutex is touched. File.Exists also returns
				// false for a null path.
				if(!System.IO.File.Exists(strFilePath))
				{
					return false;	//it's too early to score
				}
				//create or connect to the mutex first
				Mutex mut = new Mutex(false,XML_GLOBAL_MUTEX);
				//acquire (wait on) the named mutex to read the file
				if(!mut.WaitOne(1000,false))
				{
					// Waits at most 1000 ms for another holder of the named mutex, then gives up
					// and leaves the empty document.
					return false;	//Dude,where's my settings
				}
				// The file is parsed while the mutex is held, so a writer using the same name
				// cannot replace it mid-read.
				try
				{
					m_xmlDocSettings.Load(strFilePath); //load the xml file
				}
				finally
				{
					mut.ReleaseMutex();	//and release it as soon as possible
					mut.Close();		//destroy our reference to the mutex object
				}

				// Recorded before the root check, so later saves target this file even if the root
				// test fails.
				m_strSettingsFilePath = strFilePath;		//save the path for future operations
				
				//confirm that this is indeed a CDR Settings file
				if(m_xmlDocSettings.DocumentElement.Name == "CDRSettings")
				{
					// The navigator is created only for a document whose root element is named
					// CDRSettings.
					m_xmlDocNavigator = m_xmlDocSettings.CreateNavigator();	//create a new navigator
					retval=true;
				}
			}
			catch(XmlException e)
			{
				// Only XmlException is reported here, for example malformed markup. Other
				// exceptions reach the caller.
				MessageBox.Show(this,e.Message);
			}
			return retval;
		}


		public bool SaveFormattedXML(string strDestinationFilePath)
		{
			bool retval = false;
			// Only null is rejected here. Any other string goes to the writer.
			if(strDestinationFilePath == null)
			{
				return false;
			}
			try
			{
				//mutex protect the file access
				Mutex mut = new Mutex(false,XML_GLOBAL_MUTEX);
				//acquire (wait on) the named mutex to write the file
				if(!mut.WaitOne(1000,false))
				{
					return false;
				}

				try
				{
					//use an XmlTextWriter to write the xml file with a pretty format; it is closed
					//also when the save throws, e.g. for a read-only target or a document without a root
					using(XmlTextWriter wr = new XmlTextWriter(strDestinationFilePath,null))
					{
						// Indentation is the only formatting change. The whole document is rewritten, so a
						// save also pretty-prints a file that was compact.
						wr.Formatting = Formatting.Indented;
						// Writes the entire in-memory document, so callers must apply their change to
						// m_xmlDocSettings before calling.
						m_xmlDocSettings.Save(wr);
						wr.Flush();
					}
				}
				finally
				{
					// Released only after the writer is closed, so another process taking the mutex
					// sees a complete file.
					mut.ReleaseMutex();	//and release it as soon as possible
					mut.Close();		//destroy our reference to the mutex object
				}

				retval = true;
			}
			catch(Exception e)
			{
				MessageBox.Show(this,e.Message);
			}
			return retval;
		}
		//quote a value so that it can be used as a literal inside an XPath expression
		private static string XPathLiteral(string value)
		{
			// XPath 1.0 string literals have no escape character, so the quote style must be
			// chosen to suit the text. Null is treated as empty and yields ''.
			value = value ?? string.Empty;
			if(value.IndexOf('\'') == -1)
			{
				// No apostrophe, so single quotes are enough: abc becomes 'abc'.
				return "'" + value + "'";
			}
			if(value.IndexOf('"') == -1)
			{
				// Contains an apostrophe but no double quote: O'Brien becomes "O'Brien".
				return "\"" + value + "\"";
			}
			// Contains both quote kinds, so the value is split at each apostrophe and rejoined
			// with concat. Example: a'b"c becomes concat('a',"'",'b"c'), which evaluates back to
			// the original text.
			return "concat('" + value.Replace("'", "',\"'\",'") + "')";
		}
		//walk through the category name collecting nodes as we go
		private void SplitCategoryAndAddNodes(TreeNode tnParent, string strCategory)
		{
			string cat = strCategory;
			// The limit of 2 splits only at the first backslash. Example: "A\B\C" gives "A" and
			// "B\C", and the remainder is handled by recursion.
			string []res = cat.Split("\\".ToCharArray(),2);
			string catFirst = res[0];
			TreeNodeCollection tnc = null;

			if(tnParent == null)
			{
				tnc = treeNodes.Nodes;
			}
			else
			{
				tnc = tnParent.Nodes;
			}
			//check to see if the parent node already contains a child of that name
			TreeNode tnFirst = null;
			// Linear search with case-sensitive ordinal comparison, so "Data" and "data" become
			// sibling nodes.
			foreach(TreeNode tn in tnc)
			{
				if(tn.Text == catFirst)
				{
					tnFirst = tn;
					break;
				}
			} //foreach

			//only add a new child if the parent node doesn't have one of that name yet
			if(tnFirst == null)
			{
				// Shared prefixes reuse one node, so "A\B" and "A\C" both hang under a single "A".
				tnFirst = tnc.Add(catFirst);
			}
			//recurse the second half
			if(res.Length > 1)
			{
				// One level per recursion step. For "A\B\C": A is found or added under the root, B
				// under A, then C under B. A trailing backslash ("A\") adds a child with empty
				// text.
				SplitCategoryAndAddNodes(tnFirst,res[1]);
			}
		}
		/// <summary>
		/// Populate the treeview with the category hierarchy from the xml file
		/// </summary>
		public int PopulateCategories()
		{
			//clear old
			treeNodes.Nodes.Clear();
			//setup the  path separator
			treeNodes.PathSeparator = @"\";
			//with a try 'cause the xml select can throw an XPathException
			try
			{
				// Matches category elements at any depth below the root, in document order. Each
				// name attribute is a full path, so nested and flat categories are treated alike.
				XPathNodeIterator iter =  m_xmlDocNavigator.SelectDescendants("category","",false);
				//add each category to the treeview
				if(iter != null)
				{
					while((iter.MoveNext()))
					{
						string strCategory = iter.Current.GetAttribute("name","");
						// A category without a name attribute gives an empty string and so a root
						// node with empty text.
						SplitCategoryAndAddNodes(null,strCategory);
					
					} 
				}
			}
			catch(XPathException e)
			{
				MessageBox.Show(this,e.Message);
			}
			// Expanding every node fires AfterExpand, which sets the open-folder icon. The value
			// returned afterwards counts only top-level nodes, not categories.
			treeNodes.ExpandAll();
			//return the number of category nodes
			return treeNodes.Nodes.Count;
		}

		private void treeNodes_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			TreeNode tn = e.Node;
			//search for the children
			try
			{
				//clear listview
				listSettings.Items.Clear();
				// After a failed reload there is no navigator, so the list stays empty.
				if(m_xmlDocNavigator == null)
				{
					return;
				}
				// A parent node that exists only as a path prefix, e.g. "A" when only "A\B" is
				// defined, has no matching element.
				string strCategoryName = tn.FullPath;
				// When several categories share a name, only the first in document order supplies
				// the listed settings.
				XPathNodeIterator iter = m_xmlDocNavigator.Select("//category[@name="+ XPathLiteral(strCategoryName) + "]");
				iter.MoveNext();
				XPathNavigator nav = iter.Current;
				//now get all of the child settings
				XPathNodeIterator iterChild = nav.SelectChildren("setting","");
				//add each setting to the listview
				while((iterChild.MoveNext()))
				{
					// GetAttribute returns an empty string for a missing attribute, so incomplete
					// settings still get a row.
					string strName = iterChild.Current.GetAttribute("name","");
					string strType = iterChild.Current.GetAttribute("type","");
					string strValue= iterChild.Current.GetAttribute("value","");
					//add
					ListViewItem lvi = listSettings.Items.Add(strName);
					lvi.SubItems.Add(strType);
					// SubItems[1] and SubItems[2] are read back as type and value by
					// menuEditModify_Click.
					lvi.SubItems.Add(strValue);
					//and for the edit routines
					lvi.Tag = strCategoryName;

				} //while
			}
			catch(Exception eInner)
			{
				throw eInner;
			}
		}

		private void listSettings_DoubleClick(object sender, System.EventArgs e)
		{
			//same as Edit/Modify
			menuEditModify_Click(sender,e);		//simulate Edit->Modify

		}

		private void menuEditModify_Click(object sender, System.EventArgs e)
		{
			try
			{
				// With nothing selected the handler does nothing at all, including the list
				// refresh further down.
				if(listSettings.SelectedItems.Count > 0)
				{
					//create the modify dialog
					frmEditSetting dlg = new frmEditSetting();
					// Only the first selected row is edited, even when several are selected.
					ListViewItem lvi = listSettings.SelectedItems[0];
					dlg.SettingName = lvi.Text;		//setting name
					dlg.SettingType = lvi.SubItems[1].Text;	//setting type
					dlg.SettingValue = lvi.SubItems[2].Text;	//setting value
					if(dlg.ShowDialog() == DialogResult.OK)
					{
						//find the xml node to modify
						LoadXMLSettings(m_strSettingsFilePath);
						// The reload just above pulls the current disk contents, so changes made
						// meanwhile by other processes are kept. Its result is not checked. The
						// category comes from the row's Tag, set by treeNodes_AfterSelect or
						// menuEditInsert_Click.
						string strNodeCategory = (string)lvi.Tag;
						string strNodeName = lvi.Text;
						CDRXMLFile cdrxml = new CDRXMLFile(ref m_xmlDocSettings);
						// The element is looked up by the row's old name, so a rename is done
						// afterwards as a separate step on the returned node.
						XmlNode nd = cdrxml.SetSetting(strNodeCategory,strNodeName,dlg.SettingType,dlg.SettingValue);
						// Rename example: changing "Library" to "Lib" first updates type and value
						// on the "Library" element, then replaces its name attribute with "Lib".
						// SetNamedItem replaces an existing attribute of the same name.
						if(strNodeName != dlg.SettingName)
						{
							XmlAttribute attrName = m_xmlDocSettings.CreateAttribute("name",string.Empty);
							attrName.Value = dlg.SettingName;
							nd.Attributes.SetNamedItem(attrName);
						}
						//save the xml file and deal with any exceptions
						SaveFormattedXML(m_strSettingsFilePath);
					}
					//fire the swap to the same TreeNode to refresh settings
					treeNodes_AfterSelect(this,new TreeViewEventArgs(treeNodes.SelectedNode));
				}
			}
			catch(Exception eInner)
			{
				// Any exception from the dialog, lookup or save ends up here as a message box.
				MessageBox.Show(eInner.Message);
			}
		}

		private void menuEditInsert_Click(object sender, System.EventArgs e)
		{
			// A tree selection is required because the new row's category is taken from it.
			if(treeNodes.SelectedNode == null)
			{
				return;
			}
			// Adds a placeholder row ("new setting", type string, empty value) that the modify
			// dialog starts from. If the dialog is cancelled, the refresh in menuEditModify_Click
			// rebuilds the list from the document, and the unsaved placeholder disappears.
			ListViewItem lvi = listSettings.Items.Add("new setting");
			lvi.SubItems.Add("string");		//default
			lvi.SubItems.Add(string.Empty);
			// Needed because menuEditModify_Click reads the category only from the row's Tag.
			lvi.Tag = treeNodes.SelectedNode.FullPath;	//yes we need it too
			// Clears any earlier selection so that SelectedItems[0] in the modify handler is this
			// new row. The list is sorted, so its position is not fixed.
			listSettings.SelectedItems.Clear();
			lvi.Selected = true;		//select it
			//pop it up.
			menuEditModify_Click(sender,e);

		}

		private void menuEditDelete_Click(object sender, System.EventArgs e)
		{
			//check the selected treeNode
			if(treeNodes.SelectedNode == null)
			{
				return;
			}
			//confirm the delete
			if(DialogResult.No == MessageBox.Show("Are you sure you want to delete the selected settings?","CDRSettings",MessageBoxButtons.YesNo))
			{
				return;
			}

			// Deletion uses the selected tree node's path, not the rows' Tag values.
			string strNodeCategory = treeNodes.SelectedNode.FullPath;

			//find the xml node to modify; a failed reload leaves an empty document, which must not be saved
			if(!LoadXMLSettings(m_strSettingsFilePath))
			{
				return;
			}
			// Every selected row is removed from the freshly reloaded document before a single
			// save.
			foreach(ListViewItem lvi in listSettings.SelectedItems)
			{
				//find the xml node
				string strNodeName = lvi.Text;
				// Matches the first setting with this name under any category element with this
				// path.
				XmlNode ndSetting = m_xmlDocSettings.SelectSingleNode
					("//category[@name="+ XPathLiteral(strNodeCategory) + "]/"+ 
					"setting[@name=" + XPathLiteral(strNodeName)  + "]");
				// A setting no longer in the file, for example one already removed by another
				// process, is skipped.
				if(ndSetting != null)
				{
					//delete it
					XmlNode ndCategory = ndSetting.ParentNode;
					ndCategory.RemoveChild(ndSetting);
				}
			}//next item
			//save the xml file and deal with any exceptions
			SaveFormattedXML(m_strSettingsFilePath);
			//fire the swap to the same TreeNode to refresh settings
			treeNodes_AfterSelect(this,new TreeViewEventArgs(treeNodes.SelectedNode));
		}

		private void treeNodes_AfterCollapse(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			// Index 0 is the collapsed image. The selected image is set too, so the icon does not
			// change when the node is selected.
			e.Node.ImageIndex = 0;
			e.Node.SelectedImageIndex = 0;
		}

		private void treeNodes_AfterExpand(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			// Index 1 is the expanded image, applied to both states for the same reason.
			e.Node.ImageIndex = 1;
			e.Node.SelectedImageIndex = 1;
		}

		private void menuEditNewKey_Click(object sender, System.EventArgs e)
		{
			// The prompt starts empty, and only an exact empty result aborts. Whitespace-only
			// names are accepted.
			string strNodeName = frmInputText.ShowInputDialog(this,"Please enter the name of the key you wish to create.",string.Empty);
			if(strNodeName != string.Empty)	//abort on empty key
			{
				//update the UI first
				TreeNode tn;
				// With no selection the key becomes a top-level node. Otherwise it becomes a child
				// of the selected node.
				TreeNode tnSel = treeNodes.SelectedNode;
				if(tnSel == null)
				{
					//append to root
					tn = treeNodes.Nodes.Add(strNodeName);
				}
				else
				{
					//append to selected
					tn = tnSel.Nodes.Add(strNodeName);
				}
				// Example: selected "A\B" plus typed "C" gives "C" added under B and the category
				// name "A\B\C".
				string path = tn.FullPath;	//that was tough

				//create an empty category node with the appropriate name
				LoadXMLSettings(m_strSettingsFilePath);
				// After a failed reload the document has no root, so nothing is written, though
				// the tree already shows the new node.
				XmlNode nd = m_xmlDocSettings.DocumentElement;
				if(nd != null)
				{
					// Categories are always appended flat under the root. The hierarchy exists
					// only in the backslash-separated name attribute.
					XmlNode ndNew = m_xmlDocSettings.CreateElement("category",string.Empty);
					XmlAttribute attrName = m_xmlDocSettings.CreateAttribute("name",string.Empty);
					attrName.Value = path;
					ndNew.Attributes.SetNamedItem(attrName);
					//save the xml file and deal with any exceptions
					nd.AppendChild(ndNew);
					SaveFormattedXML(m_strSettingsFilePath);
					tn.EnsureVisible();
					// Selecting the node raises AfterSelect, which lists the new, still empty
					// category.
					treeNodes.SelectedNode = tn;
					//catch sub keys that need to be entered
					if(strNodeName.IndexOf(@"\") != -1)
					{
						// A typed name containing a backslash, e.g. "X\Y", was added above as one
						// node with that literal text. Rebuilding from the document splits it into
						// X and Y, and selection then moves to the first root node.
						if(PopulateCategories() > 0)
						{
							treeNodes.SelectedNode = treeNodes.Nodes[0];
						}
					}
				}
			}

		}

		private void menuEditDeleteKey_Click(object sender, System.EventArgs e)
		{
			//check the selected treeNode
			if(treeNodes.SelectedNode == null)
			{
				return;
			}
			// The confirmation text uses the short node text, while the XML lookup uses the full
			// path.
			TreeNode tn = treeNodes.SelectedNode;
			string strCategory = tn.FullPath;
			//confirm the retarded delete
			if(DialogResult.No == MessageBox.Show(
				"Are you sure you want to delete the " + tn.Text + " category and all of its settings?",
				"CDRSettings",MessageBoxButtons.YesNo))
			{
				return;
			}
			//find the xml node to modify; a failed reload leaves an empty document, which must not be saved
			if(!LoadXMLSettings(m_strSettingsFilePath))
			{
				return;
			}

			//first delete all children
			foreach(TreeNode tnc in tn.Nodes)
			{
				// The loop covers the node's direct children. Each child is matched by its full
				// path, for example "A\B" under "A", and so is every category below it by its path
				// prefix, for example "A\B\C", also when "A\B" exists only as a prefix.
				strCategory = tnc.FullPath;
				//get the nodes
				XmlNode ndc;
				while((ndc = m_xmlDocSettings.SelectSingleNode("//category[@name="+ XPathLiteral(strCategory) + " or starts-with(@name,"+ XPathLiteral(strCategory + "\\") + ")]")) != null)
				{
					//delete it
					XmlNode ndCategory = ndc.ParentNode;
					ndCategory.RemoveChild(ndc);
				}
			}

			//then delete this one
			strCategory = tn.FullPath;
			//get the node
			XmlNode ndSelf = m_xmlDocSettings.SelectSingleNode("//category[@name="+ XPathLiteral(strCategory) + "]");
			if(ndSelf != null)
			{
				//delete it
				XmlNode ndCategory = ndSelf.ParentNode;
				ndCategory.RemoveChild(ndSelf);
			}

			//save the xml file and populate
			SaveFormattedXML(m_strSettingsFilePath);
			// The tree is rebuilt from the saved document instead of removing the node by hand,
			// and the first root is selected so the list refreshes.
			if(PopulateCategories() > 0)
			{
				treeNodes.SelectedNode = treeNodes.Nodes[0];
			}
		}

		private void menuFileReload_Click(object sender, System.EventArgs e)
		{
			// Every edit is saved immediately, so reloading only picks up outside changes. A
			// failed reload still empties the in-memory document, because LoadXMLSettings resets
			// it first.
			if(LoadXMLSettings(m_strSettingsFilePath))
			{
				//redisplay the categories if it was successful
				PopulateCategories();
				if(treeNodes.Nodes.Count > 0)
				{
					treeNodes.SelectedNode = treeNodes.Nodes[0];
				}
			}
		}

		private void menuFileSaveFormatted_Click(object sender, System.EventArgs e)
		{
			//force the most recent version
			// Reloads first, so the disk file is rewritten in indented form from its current
			// contents, not from a possibly older in-memory copy. A failed reload saves nothing.
			if(LoadXMLSettings(m_strSettingsFilePath) && SaveFormattedXML(m_strSettingsFilePath))
			{
				MessageBox.Show(this,	//parent
					"The CDR Settings have been saved to the following file:\n" + 
					m_strSettingsFilePath,
					"CDRSettings");		//title
			}
		}
		//the user wants to save the current configuration to this file
		private void menuFileSaveAs_Click(object sender, System.EventArgs e)
		{
			saveFileDialog1.DefaultExt=".xml";
			if(saveFileDialog1.ShowDialog(this) == DialogResult.OK)
			{
				string strFileName = saveFileDialog1.FileName;
				// Writes the in-memory document to the chosen file. m_strSettingsFilePath is
				// unchanged, so later edits still go to the original file.
				if(SaveFormattedXML(strFileName))
				{
					MessageBox.Show(this,	//parent
						"The CDR Settings have been saved to the following file:\n" + 
						strFileName,
						"CDRSettings");		//title
				}
			}	//DialogResult.OK

		}

		private void menuEditAddDefault_Click(object sender, System.EventArgs e)
		{
			DialogResult res = MessageBox.Show(this,
				"This action will add a minimal set of default settings for connecting to a database.\n"
				+ "It should be used only in the case where the settings have been lost or deleted.\n\n"
				+ "Do you want to perform this action?",
				"CDR Settings Editor",
				MessageBoxButtons.YesNo);
			// Works on the current in-memory document without reloading from disk first.
			if(res == DialogResult.Yes)
			{
				//first find the root document node if it exists and create it if
				//it isn't there
				XmlNode nd = m_xmlDocSettings.DocumentElement;
				// The root is missing when nothing was loaded, e.g. the file did not exist.
				if(nd == null)
				{
					nd = m_xmlDocSettings.CreateElement("CDRSettings");
					m_xmlDocSettings.AppendChild(nd);	//add the document node to the root
					nd = m_xmlDocSettings.DocumentElement;	//refetch the new root element
				}

				//create a CDRXMLFile object so we have all the tools
				CDRXMLFile cdrxml = new CDRXMLFile(ref m_xmlDocSettings);

				// Each category name is this base path, ending in a backslash, plus a suffix such
				// as Directories, which gives a single backslash-separated category.
				const string STR_MELRETRA_CDR = "Software\\Melretra Technologies, Inc.\\CDR\\";
				// This category is built from its own full path, not from the base prefix above.
				const string STR_MELRETRA_DATABASE = @"Software\Melretra Technologies, Inc.\CDRDataDB\Database";

				//common app data directory
				string strCommonAppData=System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
				// The trailing backslash lets file and folder names be appended directly, e.g.
				// commonDir + "ViewSets".
				string commonDir = strCommonAppData + @"\Melretra Technologies\CDR\";
				//program files directory
				string progDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles) + @"\Melretra Technologies\CDR Dicom For Windows\";

				//add the minimal baseline settings for a connection
				cdrxml.SetSetting(STR_MELRETRA_CDR+ "Data","Library","string","CDRDataDB");
				cdrxml.SetSetting(STR_MELRETRA_DATABASE,
					"DSN","string","ODBC;DSN=CDRData;UID=sa;PWD=YOUR_PASSWORD");

				// Each call passes category, setting name, type and value. Every default here is
				// typed string.
				cdrxml.SetSetting(STR_MELRETRA_CDR+"Directories","Viewsets","string",commonDir+@"ViewSets");
				cdrxml.SetSetting(STR_MELRETRA_CDR+"Directories",	"ReportsRoot","string",commonDir+@"Reports\");
				cdrxml.SetSetting(STR_MELRETRA_CDR+"Directories","CDRDentInfo","string",commonDir);
				cdrxml.SetSetting(STR_MELRETRA_CDR+"Directories","CDRCustNotes","string",commonDir);

				cdrxml.SetSetting(STR_MELRETRA_CDR+"Help","CDRDataAdmin","string",progDir + "CDRDataAdmin.chm");
				cdrxml.SetSetting(STR_MELRETRA_CDR+"Help","CDRHelp",	"string",progDir + "CDRHelp.chm");
				cdrxml.SetSetting(STR_MELRETRA_CDR+"Help","CDRServer","string",progDir + "CDRServer.chm");
				cdrxml.SetSetting(STR_MELRETRA_CDR+"Help","CDRCeph",	 "string",progDir + "CephHelp.chm");

				//the modules group
				cdrxml.SetSetting(STR_MELRETRA_CDR+"Modules","1","string","{6C9D8966-37F2-11D5-81CB-00B0D0403E92}");
				// Module setting names are the ordinals 1 to 5 within one category.
				cdrxml.SetSetting(STR_MELRETRA_CDR+"Modules","2","string","{12B2A260-86C5-11D5-B512-00B0D0403EC5}");
				cdrxml.SetSetting(STR_MELRETRA_CDR+"Modules","3","string","{75113DD1-6F33-4879-95B9-B916230FFC54}");
				cdrxml.SetSetting(STR_MELRETRA_CDR+"Modules","4","string","{FCF0C534-2917-4756-8326-5A5DFC0A501A}");
				cdrxml.SetSetting(STR_MELRETRA_CDR+"Modules","5","string","{B008614F-983E-11D5-BEB2-00A0CC5C3A06}");
				cdrxml.SetSetting(STR_MELRETRA_CDR + "VIDEO","Driver","string","vidwdm.dll");

				//write the new badass file
				if(m_strSettingsFilePath == null || m_strSettingsFilePath == string.Empty)
				{
					//spank the user
					string strCommonDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
					// The same default location that Main loads at startup.
					string path = strCommonDir + @"\Melretra Technologies\CDR\CDRSettings.xml";
					// Used only when no file has been loaded, so the defaults have somewhere to be
					// saved.
					m_strSettingsFilePath = path;	//give the user a good path just in case the want to save it
				}
				//save the xml file and deal with any exceptions only if successful of course
				if(SaveFormattedXML(m_strSettingsFilePath))
				{
					//now populate
					LoadXMLSettings(m_strSettingsFilePath);
					// The reload just above rebuilds the navigator, which PopulateCategories needs
					// and which a root created only in memory would lack.
					PopulateCategories();
					if(treeNodes.Nodes.Count > 0)
					{
						treeNodes.SelectedNode = treeNodes.Nodes[0];
					}
				}
			}
		}
		#endregion //Private/Interface Methods
	}
}
