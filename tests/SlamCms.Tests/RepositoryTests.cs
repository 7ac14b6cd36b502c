/*
 * Tests the SlamCms repositories and the domain event dispatcher against the demo database. Each
 * test recreates the database, then resolves repositories and the raw IDbConnection from a
 * RequestScope over a fake request for "/", disposing the scope when the test ends. Writes made
 * through a repository are checked both through its own reads and by direct Dapper queries. The
 * event test swaps the static dispatcher of DomainEventsManager and puts the previous one back
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using SlamCms.Data;
using SlamCms.Data.Events;
using SlamCms.Data.Repositories;
using SlamCms.DomainEvents;
using Xunit;

namespace SlamCms.Tests
{
    [Collection("Database")]
    public class RepositoryTests
    {
        private const string Article = "a0000000-0000-4000-8000-000000000001";
        private static readonly Guid KnowledgeCenter = new Guid("51000000-0000-4000-8000-000000000001");
        private static readonly Guid Events = new Guid("51000000-0000-4000-8000-000000000002");
        private readonly DemoDatabase _database;

        public RepositoryTests(DemoDatabase database)
        {
            _database = database;
            // xunit builds a new instance for every test, so each test starts from freshly seeded
            // data, including the writes the other tests here make to ContentItem and
            // ContentItemTag.
            DemoDatabase.Recreate();
        }

        private RequestScope Scope()
        {
            return new RequestScope(_database, new FakeHttpContext("/"));
        }

        [Fact]
        public void UrlHandlersAreInsertedReadAndRemoved()
        {
            using (var scope = Scope())
            {
                var repository = scope.Resolve<IUrlHandlerRepository>();
                var handler = new UrlHandler { Url = "/old", StatusCode = 301, RedirectUrl = "/new", CreatedDate = DateTime.Now, CreatedByUserId = 1, ModifiedDate = DateTime.Now, ModifiedByUserId = 1 };
                repository.Save(handler);
                // Saved without user ids, which the test expects the repository to accept.
                repository.Save(new UrlHandler { Url = "/gone", StatusCode = 410, CreatedDate = DateTime.Now, ModifiedDate = DateTime.Now });

                Assert.True(handler.UrlHandlerId > 0);
                var read = repository.Get(handler.UrlHandlerId);
                Assert.Equal("/new", read.RedirectUrl);
                Assert.Equal(301, read.StatusCode);
                // Two means the recreated database holds no url handlers of its own.
                Assert.Equal(2, repository.GetAll().Count());

                repository.Remove(handler.UrlHandlerId);
                // An id with no row is removed without an exception; the test fails if one is
                // thrown.
                repository.Remove(12345);
                Assert.Null(repository.Get(handler.UrlHandlerId));
                Assert.Equal(new[] { "/gone" }, repository.GetAll().Select(x => x.Url).ToArray());
            }
        }

        [Fact]
        public void CommentsAreListedAndCountedPerSite()
        {
            using (var scope = Scope())
            {
                var repository = scope.Resolve<CommentRepository>();
                var comments = repository.GetComments(KnowledgeCenter).OrderBy(c => c.CommentID).ToList();
                Assert.Equal(2, comments.Count);
                Assert.Equal(Article, comments[0].ContentItemId);
                Assert.Equal("Approved", comments[0].Status);

                // One summary row per site: the events site, with no comments, still gives a row
                // whose count is zero.
                var review = repository.GetCommentsCount(KnowledgeCenter).Single();
                Assert.Equal(2, review.Comments);
                Assert.Equal(new DateTime(2024, 6, 11, 11, 0, 0), review.LastSubmitted);
                Assert.Empty(repository.GetComments(Events));
                Assert.Equal(0, repository.GetCommentsCount(Events).Single().Comments);
            }
        }

        [Fact]
        public void SaveTagsReplacesTheItemsTagsAndSkipsDuplicates()
        {
            using (var scope = Scope())
            {
                var repository = scope.Resolve<IContentItemRepository>();
                // Tag 103 appears twice. Only one row is expected for it, and 101 sorts first
                // because TagsOf orders by TagID.
                var item = new ContentItem { ContentItemId = Article, Tags = new List<Tag> { new Tag { TagId = "103" }, new Tag { TagId = "101" }, new Tag { TagId = "103" } } };
                repository.SaveTags(item);
                Assert.Equal(new[] { "101", "103" }, TagsOf(scope));

                item.Tags = new List<Tag>();
                // An empty list removes every existing tag, so saving replaces the item's tags
                // rather than adding to them.
                repository.SaveTags(item);
                Assert.Empty(TagsOf(scope));
            }
        }

        /// <summary>
        /// Reads ContentItemTag with a plain query on the scope's connection, so the check does not
        /// depend on the repository's own reads.
        /// </summary>
        private static string[] TagsOf(RequestScope scope)
        {
            return scope.Resolve<IDbConnection>().Query<string>("select TagID from ContentItemTag where ContentItemID = @id order by TagID", new { id = Article }).ToArray();
        }

        [Fact]
        public void UpdateExpirationDateStampsTheVerifier()
        {
            using (var scope = Scope())
            {
                var expiration = new DateTime(2030, 1, 31);
                scope.Resolve<IContentItemRepository>().UpdateExpirationDate(Article, expiration, 2);

                var row = scope.Resolve<IDbConnection>().Query<ContentItem>("select * from ContentItem where ContentItemID = @id", new { id = Article }).Single();
                Assert.Equal(expiration, row.ExpirationDate);
                Assert.Equal(2, row.VerifiedByUserId);
                // The verified date is expected to be set to the current time, so it is checked
                // within a minute rather than for equality.
                Assert.True(DateTime.Now - row.VerifiedDate.Value < TimeSpan.FromMinutes(1));

                // A null expiration clears the column.
                scope.Resolve<IContentItemRepository>().UpdateExpirationDate(Article, null, 1);
                Assert.Null(scope.Resolve<IDbConnection>().Query<DateTime?>("select ExpirationDate from ContentItem where ContentItemID = @id", new { id = Article }).Single());
            }
        }

        [Fact]
        public void DomainEventsReachTheHandlersOfTheirType()
        {
            var dispatcher = new DefaultEventDispatcher();
            var previous = DomainEventsManager.Dispatcher;
            // DomainEventsManager holds its dispatcher statically, so the previous one is restored
            // in finally for tests that run later.
            DomainEventsManager.Dispatcher = dispatcher;
            try
            {
                var received = new List<string>();
                DomainEventsManager.AddHandler<ContentInvalidated>(c => received.Add("action " + c.Event.PrimaryContentItemId));
                DomainEventsManager.AddHandler(new RecordingHandler(received));
                // Registered on the dispatcher directly, for a different event type than the two
                // handlers above.
                dispatcher.AddHandler<OtherEvent>(c => received.Add("other"));

                DomainEventsManager.Raise(new ContentInvalidated(Article));
                // Both the delegate and the handler object receive the event, in the order they
                // were added, and the OtherEvent handler does not.
                Assert.Equal(new[] { "action " + Article, "handler " + Article }, received);

                dispatcher.ClearHandlers<ContentInvalidated>();
                DomainEventsManager.Raise(new ContentInvalidated(Article));
                DomainEventsManager.Raise(new OtherEvent());
                // Two entries from the first raise, none from the second because clearing
                // ContentInvalidated removed both of its handlers, and one from OtherEvent: three.
                Assert.Equal(3, received.Count);
                Assert.Equal("other", received.Last());
            }
            finally
            {
                DomainEventsManager.Dispatcher = previous;
            }
        }

        /// <summary>
        /// An event type of its own, used to show that handlers are chosen by event type.
        /// </summary>
        private class OtherEvent : IDomainEvent
        {
        }

        private class RecordingHandler : IDomainEventHandler<ContentInvalidated>
        {
            private readonly List<string> _received;

            public RecordingHandler(List<string> received)
            {
                _received = received;
            }

            public void Handle(EventContext<ContentInvalidated> eventContext)
            {
                _received.Add("handler " + eventContext.Event.PrimaryContentItemId);
            }
        }
    }
}
