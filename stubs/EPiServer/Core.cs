// Stand-in of the CMS content API: content references and types, the content loader with its cache, and the language branch repository.
using System.Collections.Concurrent;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;

namespace EPiServer.Core
{
    public class ContentReference(int id)
    {
        public int ID { get; } = id;
    }

    public interface IContent
    {
        /// <summary>
        /// The CMS IContent also has members such as ContentLink, ParentLink and ContentGuid; this
        /// stub keeps only Name.
        /// </summary>
        string Name { get; set; }
    }

    public class PageData : IContent { public string Name { get; set; } = ""; }
    public class BlockData : IContent { public string Name { get; set; } = ""; }
    public class MediaData : IContent { public string Name { get; set; } = ""; }
}

namespace EPiServer.DataAbstraction
{
    public class LanguageBranch
    {
        public string LanguageID { get; set; } = "";
    }

    public interface ILanguageBranchRepository
    {
        IList<LanguageBranch> ListEnabled();
    }

    /// <summary>Reads the enabled rows of tblLanguageBranch.</summary>
    public class LanguageBranchRepository(IConfiguration config) : ILanguageBranchRepository
    {
        public IList<LanguageBranch> ListEnabled() =>
            CmsDatabase.Rows(config, "SELECT LanguageID FROM tblLanguageBranch WHERE Enabled = @enabled", ("@enabled", 1))
                .Select(r => new LanguageBranch { LanguageID = (string)r[0]! })
                .ToList();
    }
}

namespace EPiServer
{
    public interface IContentLoader
    {
        /// <summary>
        /// The CMS declares TryGet as generic over the content type and can load a given culture;
        /// here it is not generic and names the content only by its master language.
        /// </summary>
        bool TryGet(ContentReference contentLink, out IContent? content);
    }

    public interface IContentCacheRemover
    {
        void Clear();
    }

    /// <summary>
    /// Loads content from tblContent, named by its master language's tblContentLanguage row, and
    /// keeps each loaded item until Clear.
    /// </summary>
    public class ContentLoader(IConfiguration config) : IContentLoader, IContentCacheRemover
    {
        private readonly ConcurrentDictionary<int, IContent> _cache = new();

        public bool TryGet(ContentReference contentLink, out IContent? content)
        {
            if (!_cache.TryGetValue(contentLink.ID, out content) && (content = Load(contentLink.ID)) != null)
                _cache[contentLink.ID] = content;
            return content != null;
        }

        public void Clear() => _cache.Clear();

        private IContent? Load(int id)
        {
            var row = CmsDatabase.Rows(config,
                @"SELECT c.ContentType, l.Name FROM tblContent c
                  LEFT JOIN tblContentLanguage l ON l.fkContentID = c.pkID AND l.fkLanguageBranchID = c.fkMasterLanguageBranchID
                  WHERE c.pkID = @id", ("@id", id)).FirstOrDefault();
            if (row == null)
                return null;
            IContent content = row[0] switch
            {
                1 => new BlockData(),
                2 => new MediaData(),
                _ => new PageData()
            };
            content.Name = row[1] as string ?? "";
            return content;
        }
    }

    internal static class CmsDatabase
    {
        /// <summary>Runs a query on the "EPiServerDB" database and returns its rows.</summary>
        public static List<object?[]> Rows(IConfiguration config, string sql, params (string Name, object Value)[] parameters)
        {
            using var cn = new SqlConnection(config.GetConnectionString("EPiServerDB"));
            cn.Open();
            using var cmd = new SqlCommand(sql, cn);
            foreach (var (name, value) in parameters)
                cmd.Parameters.AddWithValue(name, value);
            using var rdr = cmd.ExecuteReader();
            var rows = new List<object?[]>();
            while (rdr.Read())
            {
                var row = new object?[rdr.FieldCount];
                rdr.GetValues(row!);
                rows.Add(row.Select(v => v == DBNull.Value ? null : v).ToArray());
            }
            return rows;
        }
    }
}
