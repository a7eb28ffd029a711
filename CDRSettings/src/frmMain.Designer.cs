namespace CDRSettings
{
    partial class frmMain
    {
        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMain));
            this.mainMenu1 = new System.Windows.Forms.MainMenu(this.components);
            this.menuFile = new System.Windows.Forms.MenuItem();
            this.menuFileOpen = new System.Windows.Forms.MenuItem();
            this.menuFileReload = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.menuFileSaveFormatted = new System.Windows.Forms.MenuItem();
            this.menuFileSaveAs = new System.Windows.Forms.MenuItem();
            this.menuItem4 = new System.Windows.Forms.MenuItem();
            this.menuQuit = new System.Windows.Forms.MenuItem();
            this.menuEdit = new System.Windows.Forms.MenuItem();
            this.menuEditInsert = new System.Windows.Forms.MenuItem();
            this.menuEditModify = new System.Windows.Forms.MenuItem();
            this.menuEditDelete = new System.Windows.Forms.MenuItem();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuEditNewKey = new System.Windows.Forms.MenuItem();
            this.menuEditDeleteKey = new System.Windows.Forms.MenuItem();
            this.menuItem6 = new System.Windows.Forms.MenuItem();
            this.menuEditAddDefault = new System.Windows.Forms.MenuItem();
            this.treeNodes = new System.Windows.Forms.TreeView();
            this.contextEditKeys = new System.Windows.Forms.ContextMenu();
            this.menuEditKeysNew = new System.Windows.Forms.MenuItem();
            this.menuEditKeysDelete = new System.Windows.Forms.MenuItem();
            this.imageListFolders = new System.Windows.Forms.ImageList(this.components);
            this.listSettings = new System.Windows.Forms.ListView();
            this.colSetting = new System.Windows.Forms.ColumnHeader();
            this.colType = new System.Windows.Forms.ColumnHeader();
            this.colValue = new System.Windows.Forms.ColumnHeader();
            this.contextEditSettings = new System.Windows.Forms.ContextMenu();
            this.menuContextEditInsert = new System.Windows.Forms.MenuItem();
            this.menuContextEditModify = new System.Windows.Forms.MenuItem();
            this.menuContextEditDelete = new System.Windows.Forms.MenuItem();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuFile,
            this.menuEdit});
            resources.ApplyResources(this.mainMenu1, "mainMenu1");
            // 
            // menuFile
            // 
            this.menuFile.Index = 0;
            this.menuFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuFileOpen,
            this.menuFileReload,
            this.menuItem2,
            this.menuFileSaveFormatted,
            this.menuFileSaveAs,
            this.menuItem4,
            this.menuQuit});
            resources.ApplyResources(this.menuFile, "menuFile");
            // 
            // menuFileOpen
            // 
            this.menuFileOpen.Index = 0;
            resources.ApplyResources(this.menuFileOpen, "menuFileOpen");
            this.menuFileOpen.Click += new System.EventHandler(this.menuFileOpen_Click);
            // 
            // menuFileReload
            // 
            this.menuFileReload.Index = 1;
            resources.ApplyResources(this.menuFileReload, "menuFileReload");
            this.menuFileReload.Click += new System.EventHandler(this.menuFileReload_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.Index = 2;
            resources.ApplyResources(this.menuItem2, "menuItem2");
            // 
            // menuFileSaveFormatted
            // 
            this.menuFileSaveFormatted.Index = 3;
            resources.ApplyResources(this.menuFileSaveFormatted, "menuFileSaveFormatted");
            this.menuFileSaveFormatted.Click += new System.EventHandler(this.menuFileSaveFormatted_Click);
            // 
            // menuFileSaveAs
            // 
            this.menuFileSaveAs.Index = 4;
            resources.ApplyResources(this.menuFileSaveAs, "menuFileSaveAs");
            this.menuFileSaveAs.Click += new System.EventHandler(this.menuFileSaveAs_Click);
            // 
            // menuItem4
            // 
            this.menuItem4.Index = 5;
            resources.ApplyResources(this.menuItem4, "menuItem4");
            // 
            // menuQuit
            // 
            this.menuQuit.Index = 6;
            resources.ApplyResources(this.menuQuit, "menuQuit");
            this.menuQuit.Click += new System.EventHandler(this.menuQuit_Click);
            // 
            // menuEdit
            // 
            this.menuEdit.Index = 1;
            this.menuEdit.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuEditInsert,
            this.menuEditModify,
            this.menuEditDelete,
            this.menuItem1,
            this.menuEditNewKey,
            this.menuEditDeleteKey,
            this.menuItem6,
            this.menuEditAddDefault});
            resources.ApplyResources(this.menuEdit, "menuEdit");
            // 
            // menuEditInsert
            // 
            this.menuEditInsert.Index = 0;
            resources.ApplyResources(this.menuEditInsert, "menuEditInsert");
            this.menuEditInsert.Click += new System.EventHandler(this.menuEditInsert_Click);
            // 
            // menuEditModify
            // 
            this.menuEditModify.Index = 1;
            resources.ApplyResources(this.menuEditModify, "menuEditModify");
            this.menuEditModify.Click += new System.EventHandler(this.menuEditModify_Click);
            // 
            // menuEditDelete
            // 
            this.menuEditDelete.Index = 2;
            resources.ApplyResources(this.menuEditDelete, "menuEditDelete");
            this.menuEditDelete.Click += new System.EventHandler(this.menuEditDelete_Click);
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 3;
            resources.ApplyResources(this.menuItem1, "menuItem1");
            // 
            // menuEditNewKey
            // 
            this.menuEditNewKey.Index = 4;
            resources.ApplyResources(this.menuEditNewKey, "menuEditNewKey");
            this.menuEditNewKey.Click += new System.EventHandler(this.menuEditNewKey_Click);
            // 
            // menuEditDeleteKey
            // 
            this.menuEditDeleteKey.Index = 5;
            resources.ApplyResources(this.menuEditDeleteKey, "menuEditDeleteKey");
            this.menuEditDeleteKey.Click += new System.EventHandler(this.menuEditDeleteKey_Click);
            // 
            // menuItem6
            // 
            this.menuItem6.Index = 6;
            resources.ApplyResources(this.menuItem6, "menuItem6");
            // 
            // menuEditAddDefault
            // 
            this.menuEditAddDefault.Index = 7;
            resources.ApplyResources(this.menuEditAddDefault, "menuEditAddDefault");
            this.menuEditAddDefault.Click += new System.EventHandler(this.menuEditAddDefault_Click);
            // 
            // treeNodes
            // 
            this.treeNodes.AccessibleDescription = null;
            this.treeNodes.AccessibleName = null;
            resources.ApplyResources(this.treeNodes, "treeNodes");
            this.treeNodes.BackgroundImage = null;
            this.treeNodes.ContextMenu = this.contextEditKeys;
            this.treeNodes.Font = null;
            this.treeNodes.FullRowSelect = true;
            this.treeNodes.HideSelection = false;
            this.treeNodes.HotTracking = true;
            this.treeNodes.ImageList = this.imageListFolders;
            this.treeNodes.Name = "treeNodes";
            this.treeNodes.AfterCollapse += new System.Windows.Forms.TreeViewEventHandler(this.treeNodes_AfterCollapse);
            this.treeNodes.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeNodes_AfterSelect);
            this.treeNodes.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.treeNodes_AfterExpand);
            // 
            // contextEditKeys
            // 
            this.contextEditKeys.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuEditKeysNew,
            this.menuEditKeysDelete});
            resources.ApplyResources(this.contextEditKeys, "contextEditKeys");
            // 
            // menuEditKeysNew
            // 
            this.menuEditKeysNew.Index = 0;
            resources.ApplyResources(this.menuEditKeysNew, "menuEditKeysNew");
            this.menuEditKeysNew.Click += new System.EventHandler(this.menuEditNewKey_Click);
            // 
            // menuEditKeysDelete
            // 
            this.menuEditKeysDelete.Index = 1;
            resources.ApplyResources(this.menuEditKeysDelete, "menuEditKeysDelete");
            this.menuEditKeysDelete.Click += new System.EventHandler(this.menuEditDeleteKey_Click);
            // 
            // imageListFolders
            // 
            this.imageListFolders.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListFolders.ImageStream")));
            this.imageListFolders.TransparentColor = System.Drawing.Color.Transparent;
            this.imageListFolders.Images.SetKeyName(0, "");
            this.imageListFolders.Images.SetKeyName(1, "");
            // 
            // listSettings
            // 
            this.listSettings.AccessibleDescription = null;
            this.listSettings.AccessibleName = null;
            resources.ApplyResources(this.listSettings, "listSettings");
            this.listSettings.BackgroundImage = null;
            this.listSettings.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colSetting,
            this.colType,
            this.colValue});
            this.listSettings.ContextMenu = this.contextEditSettings;
            this.listSettings.Font = null;
            this.listSettings.FullRowSelect = true;
            this.listSettings.GridLines = true;
            this.listSettings.Name = "listSettings";
            this.listSettings.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.listSettings.UseCompatibleStateImageBehavior = false;
            this.listSettings.View = System.Windows.Forms.View.Details;
            this.listSettings.DoubleClick += new System.EventHandler(this.listSettings_DoubleClick);
            resources.ApplyResources(this.colSetting, "colSetting");
            resources.ApplyResources(this.colType, "colType");
            resources.ApplyResources(this.colValue, "colValue");
            // 
            // contextEditSettings
            // 
            this.contextEditSettings.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuContextEditInsert,
            this.menuContextEditModify,
            this.menuContextEditDelete});
            resources.ApplyResources(this.contextEditSettings, "contextEditSettings");
            // 
            // menuContextEditInsert
            // 
            this.menuContextEditInsert.Index = 0;
            resources.ApplyResources(this.menuContextEditInsert, "menuContextEditInsert");
            this.menuContextEditInsert.Click += new System.EventHandler(this.menuEditInsert_Click);
            // 
            // menuContextEditModify
            // 
            this.menuContextEditModify.Index = 1;
            resources.ApplyResources(this.menuContextEditModify, "menuContextEditModify");
            this.menuContextEditModify.Click += new System.EventHandler(this.menuEditModify_Click);
            // 
            // menuContextEditDelete
            // 
            this.menuContextEditDelete.Index = 2;
            resources.ApplyResources(this.menuContextEditDelete, "menuContextEditDelete");
            this.menuContextEditDelete.Click += new System.EventHandler(this.menuEditDelete_Click);
            // 
            // splitter1
            // 
            this.splitter1.AccessibleDescription = null;
            this.splitter1.AccessibleName = null;
            resources.ApplyResources(this.splitter1, "splitter1");
            this.splitter1.BackgroundImage = null;
            this.splitter1.Font = null;
            this.splitter1.Name = "splitter1";
            this.splitter1.TabStop = false;
            // 
            // openFileDialog1
            // 
            resources.ApplyResources(this.openFileDialog1, "openFileDialog1");
            // 
            // saveFileDialog1
            // 
            resources.ApplyResources(this.saveFileDialog1, "saveFileDialog1");
            // 
            // frmMain
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.BackgroundImage = null;
            this.Controls.Add(this.splitter1);
            this.Controls.Add(this.listSettings);
            this.Controls.Add(this.treeNodes);
            this.Font = null;
            this.Menu = this.mainMenu1;
            this.Name = "frmMain";
            this.ResumeLayout(false);

        }

        #endregion
    }
}
