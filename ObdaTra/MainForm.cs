/*
 * Builds a WinForms window for browsing databases: a top panel to enter and save a server, a tree
 * on the left, and a SQL editor above a read-only result grid. Saved servers from ServerListXML
 * become root nodes tagged with their ServerInfo, and a node's children are loaded when it is
 * selected. Each node's Tag holds the object it stands for, which the context menu, DropTable and
 * ExecuteSql read back. Errors from tree selection and menu actions go through Try into a message
 * box; button actions are not wrapped that way.
 */
using System;
using System.Windows.Forms;
using IServer;
using SQLServerADO;

namespace ObdaTra
{
    /// <summary>
    /// 主窗口：服务器列表、数据库对象树、SQL查询。
    /// </summary>
    class MainForm : Form
    {
        #region 控件
        TextBox txtServerName = new TextBox();
        TextBox txtUserID = new TextBox();
        TextBox txtPassword = new TextBox();
        TextBox txtDbName = new TextBox();
        TreeView tvServers = new TreeView();
        TextBox txtSql = new TextBox();
        DataGridView dgvResult = new DataGridView();
        ToolStripStatusLabel lblStatus = new ToolStripStatusLabel();
        #endregion

        public MainForm()
        {
            Text = "ObdaTra";
            Width = 1000;
            Height = 700;

            FlowLayoutPanel pnlServer = new FlowLayoutPanel();
            pnlServer.Dock = DockStyle.Top;
            pnlServer.Height = 32;
            txtPassword.UseSystemPasswordChar = true;
            AddField(pnlServer, "服务器名", txtServerName);
            AddField(pnlServer, "登录名", txtUserID);
            AddField(pnlServer, "密码", txtPassword);
            AddField(pnlServer, "数据库", txtDbName);
            AddButton(pnlServer, "添加", AddServer);
            AddButton(pnlServer, "删除", DeleteServer);

            tvServers.Dock = DockStyle.Left;
            tvServers.Width = 260;
            tvServers.HideSelection = false;
            // Every selection reruns ShowNode, which queries the server again for server and
            // database nodes; Try turns a failed connection into a message instead of an unhandled
            // exception.
            tvServers.AfterSelect += delegate { Try(ShowNode); };
            tvServers.NodeMouseClick += delegate(object sender, TreeNodeMouseClickEventArgs e)
            {
                // A right click first selects the node under the mouse, so the context menu and
                // SelectedTable act on that node and not on the one selected before; the change
                // also runs ShowNode through AfterSelect.
                if (e.Button == MouseButtons.Right)
                    tvServers.SelectedNode = e.Node;
            };
            ContextMenuStrip mnuTable = new ContextMenuStrip();
            AddMenuItem(mnuTable, "数据", delegate { dgvResult.DataSource = SelectedTable().UserData(); });
            AddMenuItem(mnuTable, "SELECT脚本", delegate { txtSql.Text = SelectedTable().SelectSql(); });
            AddMenuItem(mnuTable, "UPDATE脚本", delegate { txtSql.Text = SelectedTable().UpdateSql(); });
            AddMenuItem(mnuTable, "CREATE脚本", delegate { txtSql.Text = SelectedTable().CreateSql(); });
            AddMenuItem(mnuTable, "删除表", DropTable);
            // The menu opens only while a table node is selected, so its items can use
            // SelectedTable() without a null check; over any other node nothing appears.
            mnuTable.Opening += delegate(object sender, System.ComponentModel.CancelEventArgs e) { e.Cancel = SelectedTable() == null; };
            tvServers.ContextMenuStrip = mnuTable;

            SplitContainer split = new SplitContainer();
            split.Dock = DockStyle.Fill;
            split.Orientation = Orientation.Horizontal;
            txtSql.Multiline = true;
            txtSql.ScrollBars = ScrollBars.Both;
            txtSql.Dock = DockStyle.Fill;
            FlowLayoutPanel pnlQuery = new FlowLayoutPanel();
            pnlQuery.Dock = DockStyle.Bottom;
            pnlQuery.Height = 32;
            AddButton(pnlQuery, "执行", ExecuteSql);
            split.Panel1.Controls.Add(txtSql);
            split.Panel1.Controls.Add(pnlQuery);
            dgvResult.Dock = DockStyle.Fill;
            dgvResult.ReadOnly = true;
            split.Panel2.Controls.Add(dgvResult);

            StatusStrip status = new StatusStrip();
            status.Items.Add(lblStatus);

            // Docking is laid out from the last-added control back to the first. The status strip
            // takes the bottom, the server panel the top, the tree the left edge with the splitter
            // beside it, and the Fill container gets the rest; another order changes which control
            // claims each edge.
            Controls.Add(split);
            Controls.Add(new Splitter());
            Controls.Add(tvServers);
            Controls.Add(pnlServer);
            Controls.Add(status);

            foreach (ServerInfo si in ServerListXML.GetServerList())
                AddServerNode(si);
        }

        #region 界面辅助
        static void AddField(Control parent, string caption, TextBox box)
        {
            Label label = new Label();
            label.Text = caption;
            label.AutoSize = true;
            label.Anchor = AnchorStyles.Left;
            parent.Controls.Add(label);
            parent.Controls.Add(box);
        }

        static void AddButton(Control parent, string caption, Action click)
        {
            Button button = new Button();
            button.Text = caption;
            button.Click += delegate { click(); };
            parent.Controls.Add(button);
        }

        static void AddMenuItem(ContextMenuStrip menu, string caption, Action click)
        {
            menu.Items.Add(caption, null, delegate { Try(click); });
        }

        /// <summary>
        /// 执行操作，失败时显示异常信息。
        /// </summary>
        static void Try(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        void AddServerNode(ServerInfo si)
        {
            TreeNode node = tvServers.Nodes.Add(si.ServerName);
            node.Tag = si;
        }

        ITable SelectedTable()
        {
            // Gives null when nothing is selected or the node's Tag is not a table, for example on
            // the untagged group nodes.
            return tvServers.SelectedNode == null ? null : tvServers.SelectedNode.Tag as ITable;
        }

        /// <summary>
        /// 选中节点所属的数据库。
        /// </summary>
        Database SelectedDatabase()
        {
            // Walks up from the selected node, so a table, view or procedure node reaches its
            // database through its group node. It tests for the concrete Database class, whose
            // ConnectString ExecuteSql needs; a server node or an empty selection gives null.
            for (TreeNode node = tvServers.SelectedNode; node != null; node = node.Parent)
            {
                if (node.Tag is Database)
                    return (Database)node.Tag;
            }
            return null;
        }
        #endregion

        #region 服务器列表
        void AddServer()
        {
            Server server = new Server();
            server.ServerName = txtServerName.Text;
            server.UserID = txtUserID.Text;
            server.Password = txtPassword.Text;
            server.DbName = txtDbName.Text;
            try
            {
                // Connect and DisConnect only test the settings; any exception from them shows one
                // generic message, and nothing is saved or added to the tree.
                server.Connect();
                server.DisConnect();
            }
            catch
            {
                MessageBox.Show("连接服务器失败，请检查服务器名、登录名和密码。");
                return;
            }
            ServerListXML.AddServer(server.ServerName, server.UserID, server.Password, server.DbName, server.GUID);
            // The saved entry is read back by GUID, so the node's Tag is the ServerInfo from the
            // list rather than the Server object used for the test.
            AddServerNode(ServerListXML.GetServerList().Find(s => s.GUID == server.GUID));
        }

        void DeleteServer()
        {
            TreeNode node = tvServers.SelectedNode;
            if (node == null)
                return;
            // Climbs to the root, so deleting works with any node of a server's subtree selected;
            // only root nodes carry a ServerInfo.
            while (node.Parent != null)
                node = node.Parent;
            ServerListXML.DeleteServer(((ServerInfo)node.Tag).GUID);
            node.Remove();
        }
        #endregion

        #region 浏览
        void ShowNode()
        {
            TreeNode node = tvServers.SelectedNode;
            // A server node gets a new Server filled from its saved settings, and its Databases
            // are read without calling Connect here. A database node gets three group nodes filled
            // from its tables, views and procedures. A table shows its columns in the grid, and a
            // view or procedure puts its text in the editor. Children are cleared first, so
            // reselecting does not duplicate them.
            if (node.Tag is ServerInfo)
            {
                ServerInfo si = (ServerInfo)node.Tag;
                Server server = new Server();
                server.GUID = si.GUID;
                server.ServerName = si.ServerName;
                server.UserID = si.UserID;
                server.Password = si.Password;
                server.DbName = si.DbName;
                node.Nodes.Clear();
                foreach (IDatabase database in server.Databases)
                    node.Nodes.Add(database.Name).Tag = database;
                node.Expand();
            }
            else if (node.Tag is IDatabase)
            {
                IDatabase database = (IDatabase)node.Tag;
                node.Nodes.Clear();
                TreeNode tables = node.Nodes.Add("表");
                foreach (ITable table in database.Tables)
                    tables.Nodes.Add(table.Name).Tag = table;
                TreeNode views = node.Nodes.Add("视图");
                foreach (IView view in database.Views)
                    views.Nodes.Add(view.Name).Tag = view;
                TreeNode procedures = node.Nodes.Add("存储过程");
                foreach (IStoredProcedure procedure in database.StoredProcedures)
                    procedures.Nodes.Add(procedure.Name).Tag = procedure;
                node.Expand();
            }
            else if (node.Tag is ITable)
                dgvResult.DataSource = ((ITable)node.Tag).Columns;
            else if (node.Tag is IView)
                txtSql.Text = ((IView)node.Tag).Text;
            else if (node.Tag is IStoredProcedure)
                txtSql.Text = ((IStoredProcedure)node.Tag).Text;
        }

        void DropTable()
        {
            ITable table = SelectedTable();
            // Only a Yes answer drops the table. The node is removed after Delete returns, so an
            // exception from Delete, shown by Try, leaves the node in place.
            if (MessageBox.Show("确定要删除表 " + table.Name + " 吗？", "删除表", MessageBoxButtons.YesNo) != DialogResult.Yes)
                return;
            table.Delete();
            tvServers.SelectedNode.Remove();
        }
        #endregion

        #region 查询
        void ExecuteSql()
        {
            Database database = SelectedDatabase();
            if (database == null)
            {
                MessageBox.Show("请先选择数据库。");
                return;
            }
            BLL.SQLAnalyzer analyzer = new BLL.SQLAnalyzer();
            // Runs the editor's text against the selected database. When CanExec is set, the
            // result table fills the grid and the info goes to the status bar; otherwise only the
            // error message is shown there.
            analyzer.AnalyzSql(database.ConnectString, txtSql.Text);
            if (analyzer.CanExec)
            {
                dgvResult.DataSource = analyzer.ResultDT;
                lblStatus.Text = analyzer.ResultInfo;
            }
            else
                lblStatus.Text = analyzer.ErrMessage;
        }
        #endregion
    }
}
