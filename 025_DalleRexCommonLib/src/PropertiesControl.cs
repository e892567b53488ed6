using System;
using System.Drawing;
using System.Windows.Forms;

namespace DalleRex.CommonLib
{
	/// <summary>
	/// Pages of settings chosen from a tree: categories are tree nodes, each page is a node (named by the page's Text)
	/// under its category, and the page of the selected node is shown beside the tree.
	/// </summary>
	public class PropertiesControl : UserControl
	{
		//----------------------------------------------------------------
		private TreeView m_objTree = new TreeView();
		private Splitter m_objSplitter = new Splitter();
		private Panel m_pnlPages = new Panel();
		private UserControl m_objSelectedPage;
		private bool m_bDockFillPages = true;

		//----------------------------------------------------------------
		public PropertiesControl()
		{
			m_objTree.Dock = DockStyle.Left;
			m_objTree.Width = 150;
			m_objTree.HideSelection = false;
			m_objTree.AfterSelect += new TreeViewEventHandler(Tree_AfterSelect);
			m_objSplitter.Dock = DockStyle.Left;
			m_pnlPages.Dock = DockStyle.Fill;
			m_pnlPages.AutoScroll = true;
			Controls.Add(m_pnlPages);
			Controls.Add(m_objSplitter);
			Controls.Add(m_objTree);
		}

		//----------------------------------------------------------------
		public int TreeWidth
		{
			get { return m_objTree.Width; }
			set { m_objTree.Width = value; }
		}

		//----------------------------------------------------------------
		/// <summary>Whether the pages fill the space beside the tree (else they keep their own size).</summary>
		public bool DockFillPages
		{
			get { return m_bDockFillPages; }
			set { m_bDockFillPages = value; }
		}

		//----------------------------------------------------------------
		/// <summary>Adds a category at the top of the tree.</summary>
		public TreeNode AddCategory(string a_sName)
		{
			return AddCategory(a_sName, null);
		}

		//----------------------------------------------------------------
		/// <summary>Adds a category under another (at the top when the parent is null).</summary>
		public TreeNode AddCategory(string a_sName, TreeNode a_objParent)
		{
			TreeNode objNode = new TreeNode(a_sName);
			if (a_objParent == null)
			{
				m_objTree.Nodes.Add(objNode);
			}
			else
			{
				a_objParent.Nodes.Add(objNode);
				a_objParent.Expand();
			}
			return objNode;
		}

		//----------------------------------------------------------------
		/// <summary>Removes a category with its sub-categories and their pages.</summary>
		public void RemoveCategory(TreeNode a_objCategory)
		{
			TreeNode[] objChildren = new TreeNode[a_objCategory.Nodes.Count];
			a_objCategory.Nodes.CopyTo(objChildren, 0);
			foreach (TreeNode objChild in objChildren)
			{
				if (objChild.Tag is Control)
				{
					RemovePageControl((Control)objChild.Tag);
				}
				else
				{
					RemoveCategory(objChild);
				}
			}
			a_objCategory.Remove();
		}

		//----------------------------------------------------------------
		/// <summary>Adds a page under a category (a page added before moves there); it is shown when its node is selected.</summary>
		public void AddPage(TreeNode a_objCategory, Control a_objPage)
		{
			RemovePage(a_objPage);
			TreeNode objNode = new TreeNode(a_objPage.Text);
			objNode.Tag = a_objPage;
			a_objCategory.Nodes.Add(objNode);
			a_objCategory.Expand();
			a_objPage.Visible = false;
			if (m_bDockFillPages)
			{
				a_objPage.Dock = DockStyle.Fill;
			}
			else
			{
				a_objPage.Location = new Point(0, 0);
			}
			m_pnlPages.Controls.Add(a_objPage);
		}

		//----------------------------------------------------------------
		public void RemovePage(Control a_objPage)
		{
			TreeNode objNode = FindNode(m_objTree.Nodes, delegate(TreeNode n) { return n.Tag == a_objPage; });
			if (objNode != null)
			{
				objNode.Remove();
			}
			RemovePageControl(a_objPage);
		}

		//----------------------------------------------------------------
		private void RemovePageControl(Control a_objPage)
		{
			if (a_objPage == m_objSelectedPage)
			{
				m_objSelectedPage = null;
			}
			m_pnlPages.Controls.Remove(a_objPage);
		}

		//----------------------------------------------------------------
		/// <summary>The page of that name (its node's text), or null.</summary>
		public Control GetPageNode(string a_sName)
		{
			TreeNode objNode = FindNode(m_objTree.Nodes, delegate(TreeNode n) { return n.Tag is Control && n.Text == a_sName; });
			return objNode == null ? null : (Control)objNode.Tag;
		}

		//----------------------------------------------------------------
		/// <summary>The category of that name, or null.</summary>
		public TreeNode GetCategoryNode(string a_sName)
		{
			return FindNode(m_objTree.Nodes, delegate(TreeNode n) { return !(n.Tag is Control) && n.Text == a_sName; });
		}

		//----------------------------------------------------------------
		/// <summary>The page shown; setting it selects its node and shows it.</summary>
		public UserControl SelectedPage
		{
			get { return m_objSelectedPage; }
			set
			{
				if (value == null)
				{
					ShowPage(null);
					return;
				}
				TreeNode objNode = FindNode(m_objTree.Nodes, delegate(TreeNode n) { return n.Tag == value; });
				if (objNode != null && m_objTree.SelectedNode != objNode)
				{
					m_objTree.SelectedNode = objNode;
				}
				ShowPage(value);
			}
		}

		//----------------------------------------------------------------
		private void Tree_AfterSelect(object sender, TreeViewEventArgs e)
		{
			UserControl objPage = e.Node.Tag as UserControl;
			if (objPage != null)
			{
				ShowPage(objPage);
			}
		}

		//----------------------------------------------------------------
		private void ShowPage(UserControl a_objPage)
		{
			if (a_objPage == m_objSelectedPage)
			{
				return;
			}
			if (m_objSelectedPage != null)
			{
				m_objSelectedPage.Visible = false;
			}
			m_objSelectedPage = a_objPage;
			if (a_objPage != null)
			{
				a_objPage.Visible = true;
			}
		}

		//----------------------------------------------------------------
		private static TreeNode FindNode(TreeNodeCollection a_objNodes, Predicate<TreeNode> a_objMatch)
		{
			foreach (TreeNode objNode in a_objNodes)
			{
				if (a_objMatch(objNode))
				{
					return objNode;
				}
				TreeNode objFound = FindNode(objNode.Nodes, a_objMatch);
				if (objFound != null)
				{
					return objFound;
				}
			}
			return null;
		}
	}
}
