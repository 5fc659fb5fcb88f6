using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Shared.Storage.DatabaseInitialization;

namespace Shared.Storage.DocumentDb
{
    /// <summary>
    /// Documents stored as JSON, one row each, by document type.
    /// </summary>
    public class DocumentDatabase
    {
        private readonly IDatabaseUpdaterProvider _provider;
        /// <summary>
        /// Keyed by the document class T and guarded by a lock. Configure replaces any earlier
        /// entry for the same T.
        /// </summary>
        private readonly Dictionary<Type, object> _configurations = new Dictionary<Type, object>();

        public DocumentDatabase(IDatabaseUpdaterProvider provider)
        {
            _provider = provider;
        }

        public void Configure<T>(DocumentConfiguration<T> configuration)
        {
            lock (_configurations)
                _configurations[typeof(T)] = configuration;
        }

        private DocumentConfiguration<T> Configuration<T>()
        {
            lock (_configurations)
                return (DocumentConfiguration<T>)_configurations[typeof(T)];
        }

        /// <summary>
        /// The stored documents of T's document type, each passed through the configured metadata
        /// update.
        /// </summary>
        public Task<IEnumerable<T>> GetAsync<T>(DocumentQuery query, CancellationToken cancellationToken)
        {
            var configuration = Configuration<T>();
            var documents = new List<T>();
            using (var queryable = _provider.OpenConnection())
            using (var command = queryable.CreateCommand("SELECT Id, Timestamp, Content FROM Documents WHERE DocumentType = @p0", configuration.DocumentType))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var document = JsonConvert.DeserializeObject<T>(reader.GetString(2));
                    // Id and Timestamp come from the columns, not the JSON, so the hook can put
                    // them onto the document. A NULL Timestamp gives null.
                    var metadata = new DocumentMetadata(reader.GetString(0), reader.IsDBNull(1) ? null : reader.GetString(1));
                    // Without a hook the document is returned exactly as deserialized.
                    documents.Add(configuration.UpdateDocumentMetadata == null ? document : configuration.UpdateDocumentMetadata(document, metadata));
                }
            }
            return Task.FromResult<IEnumerable<T>>(documents);
        }

        /// <summary>
        /// Stores a new document of T's document type under its configured id and next timestamp,
        /// leaving out the members that are not serialized.
        /// </summary>
        public Task InsertAsync<T>(T document, CancellationToken cancellationToken)
        {
            var configuration = Configuration<T>();
            var content = JObject.FromObject(document);
            foreach (var member in configuration.NotSerialized)
                content.Remove(((MemberExpression)member.Body).Member.Name);
            // Null when no computed timestamp is set, and then stored as NULL.
            var timestamp = configuration.GetNextTimestamp?.Invoke(configuration.GetTimestamp(document));
            using (var queryable = _provider.OpenConnection())
            using (var command = queryable.CreateCommand("INSERT INTO Documents (Id, DocumentType, Timestamp, Content) VALUES (@p0, @p1, @p2, @p3)",
                configuration.GetId(document), configuration.DocumentType, timestamp, content.ToString(Formatting.None)))
                command.ExecuteNonQuery();
            return Task.FromResult(0);
        }
    }

    public class DocumentQuery
    {
        public static readonly DocumentQuery All = new DocumentQuery();
    }

    public class DocumentMetadata
    {
        public string Id { get; }
        public string Timestamp { get; }

        public DocumentMetadata(string id, string timestamp)
        {
            Id = id;
            Timestamp = timestamp;
        }
    }

    public static class DocumentConfiguration
    {
        public static DocumentConfiguration<T> Create<T>() => new DocumentConfiguration<T>();
    }

    /// <summary>
    /// How documents of one type are stored: type name, id, key, timestamp and members left out.
    /// </summary>
    public class DocumentConfiguration<T>
    {
        /// <summary>
        /// Defaults to the class's short name, so two classes with one name share rows unless
        /// SetDocumentType tells them apart.
        /// </summary>
        public string DocumentType { get; private set; } = typeof(T).Name;
        public Func<T, string> GetId { get; private set; }
        public Func<T, string> GetKey { get; private set; }
        public Func<T, string> GetTimestamp { get; private set; }
        public Func<string, string> GetNextTimestamp { get; private set; }
        public List<LambdaExpression> NotSerialized { get; } = new List<LambdaExpression>();
        public bool SequenceDisabled { get; private set; }
        public Func<T, DocumentMetadata, T> UpdateDocumentMetadata { get; private set; }

        public DocumentConfiguration<T> SetDocumentType(string documentType) { DocumentType = documentType; return this; }

        public DocumentConfiguration<T> SetId(Func<T, string> getId) { GetId = getId; return this; }

        public DocumentConfiguration<T> SetComputedKey(Func<T, string> getKey) { GetKey = getKey; return this; }

        public DocumentConfiguration<T> SetComputedTimestamp(Func<T, string> getTimestamp, Func<string, string> getNextTimestamp)
        {
            GetTimestamp = getTimestamp;
            GetNextTimestamp = getNextTimestamp;
            return this;
        }

        public DocumentConfiguration<T> DoNotSerialize<TMember>(Expression<Func<T, TMember>> member) { NotSerialized.Add(member); return this; }

        public DocumentConfiguration<T> DisableSequence() { SequenceDisabled = true; return this; }

        public DocumentConfiguration<T> SetUpdateDocumentMetadata(Func<T, DocumentMetadata, T> updateDocumentMetadata) { UpdateDocumentMetadata = updateDocumentMetadata; return this; }
    }
}
