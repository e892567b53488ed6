/*
 * Builds the main window over a data folder and checks three things: the folder tree it shows, how
 * commands are routed to the database, and which thread shows errors raised on another thread.
 * xUnit builds a new instance of the class for every test, so each test gets its own temporary
 * folder from the field initializer. Dispose deletes that folder after the test.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DalleRex.CommonData;
using DalleRex.DataBaseLibrary;
using DalleRex.PlugIn;
using Xunit;
using static DalleRex.Tests.TestSupport;

namespace DalleRex.Tests
{
	public class HostTests : IDisposable
	{
		private readonly TempFolder m_objFolder = new TempFolder("dalleRexHost");

		public void Dispose()
		{
			m_objFolder.Dispose();
		}

		[Fact]
		public void StartShowsTheDataFolderTree()
		{
			// The database is written before the form exists, so the form has to read it from disk
			// when it starts.
			DataBase objDataBase = new DataBase(m_objFolder.Folder);
			PWObject objArea = objDataBase.AddPWObject("North", ObjectType.Folder, null);
			objDataBase.AddPWObject("Site A", ObjectType.Site, objArea);
			LoggingFunction objFlow = new LoggingFunction("Flow", "Site A", LoggingFunctionEnum.Flow, ReadingsTypeEnum.Average, DataUnitsEnum.LitresPerSec, TimeSpan.FromMinutes(15));
			objFlow.AddLoggedDataBlock(new DateTime(2026, 12, 1), new double[] { 1, 2 }, DataUnitsEnum.LitresPerSec);
			objDataBase.AddLoggingFunction(objFlow, false);

			// The folder goes in as a command-line argument array through Program.GetDataFolder,
			// the same way the program receives it.
			using (AppMainForm objForm = new AppMainForm(Program.GetDataFolder(new string[] { m_objFolder.Folder })))
			{
				TreeNode objRoot = objForm.Tree.Nodes[0];
				// The root's first child is the North folder and its first child is the site,
				// following the parents given to AddPWObject.
				TreeNode objSite = objRoot.Nodes[0].Nodes[0];
				Assert.Equal("Site A", objSite.Text);
				Assert.Equal("Flow", objSite.Nodes[0].Text);
				Assert.True(((PWObject)objSite.Nodes[0].Tag).IsLoggingFunction());
			}
		}

		[Fact]
		public void StartsOnAMissingFolderAndRoutesCommandsToTheDataBase()
		{
			using (AppMainForm objForm = new AppMainForm(m_objFolder.Folder))
			{
				Assert.Empty(objForm.Tree.Nodes[0].Nodes);
				LoggingFunction objPressure = new LoggingFunction("Pressure", "Site B", LoggingFunctionEnum.Pressure, ReadingsTypeEnum.Average, DataUnitsEnum.Metres, TimeSpan.FromMinutes(5));
				objPressure.AddLoggedDataBlock(new DateTime(2026, 12, 1), new double[] { 30.5 }, DataUnitsEnum.Metres);

				// The save is routed by target name and verb. RefreshTree is called before the
				// check, so the test does not depend on the save updating the tree by itself.
				Assert.True(objForm.Execute(new PlugCmd(this, "DataBase", "saveloggeddata", objPressure)));
				objForm.RefreshTree();

				Assert.Equal("Site B", objForm.Tree.Nodes[0].Nodes[0].Text);
				Assert.True(Directory.Exists(m_objFolder.Folder));
			}
		}

		[Fact]
		public void ErrorsFromAnotherThreadAreShownOnTheWindowsThread()
		{
			using (AppMainForm objForm = new AppMainForm(m_objFolder.Folder))
			{
				objForm.Show();
				ToolStripItem objStatus = objForm.Controls.OfType<StatusStrip>().Single().Items[0];
				int nThread = 0;
				// Records the thread that changed the status text, to compare with the test thread
				// once the boxes are up.
				objStatus.TextChanged += delegate { nThread = Thread.CurrentThread.ManagedThreadId; };
				// two at once, as the SMS plug-in's thread hands them in
				Thread objWorker = new Thread(delegate() { objForm.ErrorMessage(true, "first"); objForm.ErrorMessage(true, "second"); });
				objWorker.Start();
				objWorker.Join();

				// Message boxes are found as open forms, other than the main one, that carry the
				// main window's caption.
				Func<Form[]> objBoxes = () => Application.OpenForms.Cast<Form>().Where(f => f != objForm && f.Text == objForm.Text).ToArray();
				// The worker has already been joined, yet the status text and both boxes appear
				// later on this thread, so the test waits for all of them.
				WaitFor(() => objStatus.Text == "second" && objBoxes().Length == 2, "the status and the two boxes");
				Assert.Equal(Thread.CurrentThread.ManagedThreadId, nThread);
				foreach (Form objBox in objBoxes())
				{
					// Each box must belong to this thread. Closing the boxes keeps them from
					// outliving the test.
					Assert.False(objBox.InvokeRequired);
					objBox.Close();
				}
			}
		}
	}
}
