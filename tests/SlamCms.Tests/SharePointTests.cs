/*
 * Exercises the SharePoint client services against an HTTP server run in this process.
 * SharePointFixture builds a data folder on disk, starts the server over it and deletes the folder
 * when the class is done. SharePointTests share that one server, so each test that adds data uses
 * fresh GUIDs for names and SLAM IDs, and its assertions don't depend on what other tests add.
 * Some tests write files straight into the data folder through FilePath to act as changes made on
 * the server. They then check what ListService, DocumentLibraryService, SearchService and the
 * document and image services return.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Web.Mvc;
using System.Xml.Linq;
using SharePointServer;
using SlamCms.Common;
using SlamCms.SharePointServices;
using Xunit;

namespace SlamCms.Tests
{
    /// <summary>
    /// The SharePoint stand-in, run in this process on the port of config/Environment.config's
    /// AdminUrl, over a fresh data folder: a moderated list /Lists/Tasks, a library /Documents
    /// holding guide.txt (SLAM ID doc-1) and the account of the config's NetworkCredential.
    /// </summary>
    public class SharePointFixture : IDisposable
    {
        public const string AdminUrl = "http://127.0.0.1:18090/";

        public SharePointFixture()
        {
            // A new GUID names the folder, so each fixture instance gets its own lists, files and
            // users, and leftovers from an earlier run can't be read.
            DataFolder = Path.Combine(Path.GetTempPath(), "slamcms-sharepoint-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(DataFolder, "lists"));
            Directory.CreateDirectory(Path.Combine(DataFolder, "files", "Documents"));
            // The tasks list has moderation turned on, which is why a task added later reads back
            // as pending.
            List("Tasks", "/Lists/Tasks", "GenericList", "TRUE").Save(Path.Combine(DataFolder, "lists", "tasks.xml"));
            List("Documents", "/Documents", "DocumentLibrary", "FALSE",
                new XElement("Item", new XAttribute("ID", 1), new XAttribute("Title", "Installation guide"), new XAttribute("SLAM_x0020_ID", "doc-1"),
                    new XAttribute("FileLeafRef", "guide.txt"), new XAttribute("FileRef", "/Documents/guide.txt"), new XAttribute("FileDirRef", "/Documents"),
                    new XAttribute("Modified", "2024-06-01 10:00:00"))).Save(Path.Combine(DataFolder, "lists", "documents.xml"));
            // This text and the item above with SLAM ID doc-1 are what the search and redirector
            // tests expect to find.
            File.WriteAllText(FilePath("Documents/guide.txt"), "How to install.");
            new XElement("Users", new XElement("User", new XAttribute("Name", "tester"), new XAttribute("Password", "secret"), new XAttribute("Domain", "SLAMCMS")))
                .Save(Path.Combine(DataFolder, "users.xml"));

            // The port must match the one in AdminUrl, because every test builds its service URLs
            // from AdminUrl.
            var server = new Server(18090, new ListStore(DataFolder), new UserStore(DataFolder));
            // Start runs on the constructing thread and only Run goes to the background thread, so
            // whatever Start sets up is done before the constructor returns and the first test
            // sends a request.
            server.Start();
            // A background thread won't keep the test process alive once the tests end.
            new Thread(server.Run) { IsBackground = true }.Start();
        }

        public string DataFolder { get; private set; }

        /// <summary>
        /// Maps a server-relative URL to the file the server reads, so tests can change or delete a
        /// document without going through the services. For example, "Documents/guide.txt" maps to
        /// DataFolder\files\Documents\guide.txt.
        /// </summary>
        public string FilePath(string serverRelativeUrl)
        {
            return Path.Combine(DataFolder, "files", serverRelativeUrl);
        }

        private static XElement List(string title, string rootFolder, string type, string moderation, params object[] items)
        {
            // The "B" format wraps the GUID in braces. The items passed in become child elements
            // of the list.
            return new XElement("List", new XAttribute("Id", Guid.NewGuid().ToString("B")), new XAttribute("Title", title),
                new XAttribute("RootFolder", rootFolder), new XAttribute("Type", type), new XAttribute("EnableModeration", moderation), items);
        }

        public void Dispose()
        {
            // The delete is recursive, so it also removes files the tests added.
            Directory.Delete(DataFolder, true);
        }
    }

    public class SharePointTests : IClassFixture<SharePointFixture>
    {
        private const string TasksUrl = SharePointFixture.AdminUrl + "Lists/Tasks";
        private readonly SharePointFixture sharePoint;

        public SharePointTests(SharePointFixture sharePoint)
        {
            this.sharePoint = sharePoint;
        }

        /// <summary>
        /// The list item shape the tests send and read back. ID and _ModerationStatus only come
        /// back from the server and are never sent.
        /// </summary>
        public class TaskItem : ISharePointServiceItem
        {
            public int ID { get; set; }
            public string Title { get; set; }
            public string SLAM_x0020_ID { get; set; }
            public int _ModerationStatus { get; set; }

            public XElement ToServiceXml()
            {
                // A null property gives a null child, which XElement skips. An update that sets
                // only Title therefore sends no SLAM_x0020_ID field.
                return new XElement("Fields",
                    Title == null ? null : new XElement("Field", new XAttribute("Name", "Title"), Title),
                    SLAM_x0020_ID == null ? null : new XElement("Field", new XAttribute("Name", "SLAM_x0020_ID"), SLAM_x0020_ID));
            }
        }

        private static TaskItem AddTask(string title)
        {
            // A new SLAM ID on each call lets GetItem find exactly this task, even though other
            // tests add tasks to the same list.
            var slamId = Guid.NewGuid().ToString();
            Assert.Equal(ServiceResponseMessageCode.None, ListService.AddItem(TasksUrl, new TaskItem { Title = title, SLAM_x0020_ID = slamId }).MessageCode);
            // Reading the task back is the only way to learn the ID the server assigned and its
            // moderation status.
            var added = ListService.GetItem<TaskItem>(TasksUrl, slamId);
            Assert.Equal(ServiceResponseMessageCode.None, added.MessageCode);
            return added.Response;
        }

        private static string ReadAll(FileData data)
        {
            // Disposing the reader also disposes the content stream it wraps.
            using (var reader = new StreamReader(data.Content))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// A request whose Server.MapPath maps "~/" to the folder "site" of the data folder.
        /// </summary>
        private FakeHttpContext SiteRequest()
        {
            return new FakeHttpContext("/") { ApplicationFolder = Path.Combine(sharePoint.DataFolder, "site") };
        }

        private SharePointDocumentService DocumentService()
        {
            // Each call makes a new service over the same site folder, so a local copy saved by
            // one service instance can be seen by the next.
            return new SharePointDocumentService(SiteRequest());
        }

        [Fact]
        public void AddItem_then_GetItem_by_slam_id_gives_the_pending_item()
        {
            var task = AddTask("Write the report");

            Assert.Equal("Write the report", task.Title);
            Assert.True(task.ID > 0);
            Assert.Equal((int)ModerationStatus.Pending, task._ModerationStatus);
        }

        [Fact]
        public void UpdateItem_changes_the_field()
        {
            var task = AddTask("Draft title");

            ListService.UpdateItem(TasksUrl, task.ID, new TaskItem { Title = "Final title" });
            // The update must not leave a WCF operation context set on the test thread.
            Assert.Null(System.ServiceModel.OperationContext.Current);

            Assert.Equal("Final title", ListService.GetItem<TaskItem>(TasksUrl, task.ID).Response.Title);
        }

        [Fact]
        public void UpdateItemModerationStatus_approves_the_item()
        {
            var task = AddTask("Needs approval");

            ListService.UpdateItemModerationStatus(TasksUrl, task.ID, ModerationStatus.Approved);
            Assert.Null(System.ServiceModel.OperationContext.Current);

            Assert.Equal((int)ModerationStatus.Approved, ListService.GetItem<TaskItem>(TasksUrl, task.ID).Response._ModerationStatus);
        }

        [Fact]
        public void DeleteItem_removes_the_item()
        {
            var task = AddTask("Short lived");

            Assert.Equal(ServiceResponseMessageCode.None, ListService.DeleteItem(TasksUrl, task.ID).MessageCode);

            // After the delete, a lookup by ID reports an error code rather than throwing. A
            // missing list, by contrast, throws.
            Assert.Equal(ServiceResponseMessageCode.Error, ListService.GetItem<TaskItem>(TasksUrl, task.ID).MessageCode);
        }

        [Fact]
        public void DeleteItem_of_a_missing_item_reports_the_error()
        {
            var result = ListService.DeleteItem(TasksUrl, 9999);

            Assert.Equal(ServiceResponseMessageCode.Error, result.MessageCode);
            Assert.Contains("does not exist", result.Message);
        }

        [Fact]
        public void GetItem_of_an_unknown_list_fails()
        {
            // An unknown list throws instead of returning an error code, unlike the missing-item
            // cases above.
            var e = Assert.ThrowsAny<Exception>(() => ListService.GetItem<TaskItem>(SharePointFixture.AdminUrl + "Lists/Nowhere", 1));

            Assert.Contains("List does not exist", e.Message);
        }

        [Fact]
        public void DocumentLibrary_AddItem_stores_a_file_that_GetFileData_reads()
        {
            // The GUID keeps the file name unique within the shared Documents library.
            var fileName = "notes-" + Guid.NewGuid().ToString("N") + ".txt";

            var added = DocumentLibraryService.AddItem(SharePointFixture.AdminUrl + "Documents", fileName, new MemoryStream(Encoding.UTF8.GetBytes("meeting notes")));
            var read = DocumentLibraryService.GetFileData(SharePointFixture.AdminUrl + "Documents/" + fileName);

            // A positive Response is the item ID the library assigned to the new file.
            Assert.True(added.Response > 0);
            Assert.Equal(ServiceResponseMessageCode.None, read.MessageCode);
            Assert.Equal("meeting notes", ReadAll(read.Response));
        }

        [Fact]
        public void DocumentLibrary_GetFileData_of_a_missing_file_reports_an_error()
        {
            var read = DocumentLibraryService.GetFileData(SharePointFixture.AdminUrl + "Documents/missing.txt");

            Assert.Equal(ServiceResponseMessageCode.Error, read.MessageCode);
            // The server's HTTP status 404 reaches the caller inside the error message.
            Assert.Contains("404", read.Message);
        }

        [Fact]
        public void SearchService_finds_an_item_by_a_word()
        {
            // The lowercase word still matches the title "Installation guide". Title and Path are
            // the only columns asked for, and the search is limited to the Documents scope.
            var results = SearchService.GetRelevantResults(SharePointFixture.AdminUrl, new[] { "Title", "Path" }, new[] { "Documents" }, "installation").Response;

            // Only guide.txt is expected to match. Files that other tests add have names and
            // contents without the word.
            var row = Assert.Single(results.Rows.Cast<System.Data.DataRow>());
            Assert.Equal("Installation guide", row["Title"]);
            Assert.EndsWith("/Documents/guide.txt", (string)row["Path"]);
        }

        [Fact]
        public void DocumentService_Retrieve_serves_the_cached_copy_until_invalidated()
        {
            var url = "Documents/cached-" + Guid.NewGuid().ToString("N") + ".txt";
            File.WriteAllText(sharePoint.FilePath(url), "version 1");
            var service = DocumentService();

            // The first Retrieve fetches from the server and keeps a local copy.
            Assert.Equal("version 1", ReadAll(service.Retrieve(url)));
            File.WriteAllText(sharePoint.FilePath(url), "version 2");
            // The server file now says "version 2", but the service still serves its local copy
            // until Invalidate is called.
            Assert.Equal("version 1", ReadAll(service.Retrieve(url)));
            service.Invalidate(url);
            Assert.Equal("version 2", ReadAll(service.Retrieve(url)));
            // Deleted on the server: the cached copy is no longer served.
            File.Delete(sharePoint.FilePath(url));
            // Invalidate forces the next Retrieve back to the server, which now has no file, so
            // Retrieve throws instead of falling back to the old copy.
            service.Invalidate(url);
            Assert.Throws<FileNotFoundException>(() => service.Retrieve(url));
        }

        [Fact]
        public void DocumentService_Save_stores_a_document_that_was_never_retrieved()
        {
            var url = "Documents/saved-" + Guid.NewGuid().ToString("N") + ".txt";
            // A site folder that no other test uses means no local copy of this URL can exist, so
            // Save works without an earlier Retrieve.
            var service = new SharePointDocumentService(new FakeHttpContext("/") { ApplicationFolder = Path.Combine(sharePoint.DataFolder, "unused-site") });

            service.Save(url, new MemoryStream(Encoding.UTF8.GetBytes("saved")));

            Assert.Equal("saved", File.ReadAllText(sharePoint.FilePath(url)));
        }

        [Fact]
        public void DocumentService_Retrieve_gets_a_document_through_the_redirector()
        {
            // The extension method is called on a null UrlHelper. This works only because it is an
            // extension method; it builds the redirector path for document doc-1 in the live
            // state.
            var target = ((UrlHelper)null).AdminRedirectorRelative("document", "doc-1", new { state = "live" });

            // The second argument is the local file path, relative to the site folder, where the
            // fetched copy is kept.
            var data = DocumentService().Retrieve(target, "ContentItems\\doc-1-live.file");

            Assert.Equal("text/plain", data.ContentType);
            Assert.Equal("How to install.", ReadAll(data));
        }

        [Fact]
        public void DocumentService_Retrieve_of_an_unknown_document_throws_FileNotFound()
        {
            var target = ((UrlHelper)null).AdminRedirectorRelative("document", "no-such-id", new { state = "live" });

            // The redirector's 404 arrives as a FileNotFoundException, and the HTTP error is kept
            // as the inner exception.
            var e = Assert.Throws<FileNotFoundException>(() => DocumentService().Retrieve(target, "ContentItems\\no-such-id-live.file"));

            Assert.Contains("404", e.InnerException.Message);
        }

        [Fact]
        public void ImageService_Retrieve_resizes_the_image()
        {
            var url = "Documents/picture-" + Guid.NewGuid().ToString("N") + ".png";
            using (var bitmap = new Bitmap(40, 20))
            {
                bitmap.Save(sharePoint.FilePath(url), ImageFormat.Png);
            }

            // A width of 10 on the 40 by 20 image keeps the 2:1 ratio, so the result is 10 by 5.
            var data = new SharePointImageService(SiteRequest()).Retrieve(url, width: 10);

            using (var image = Image.FromStream(data.Content))
            {
                Assert.Equal(new Size(10, 5), image.Size);
            }
        }
    }
}
