/*
 * Changes the master language of a content item, and optionally of every descendant, by rewriting
 * language columns in the CMS SQL tables directly; the content loader is used only to read and
 * classify items. SwitchAsync checks the options, resolves the target culture to a language-branch
 * id and collects the ids to process. It then walks those ids in batches of twenty, calling
 * ChangeMasterForOneAsync for each page or media item and for the blocks each page reaches through
 * softlinks. One open SqlConnection and one processedIds set serve the whole run, so an id reached
 * twice is changed once. After each batch a partial result with running totals is yielded, and a
 * last result holds everything.
 */
using System.Data;
using System.Globalization;
using EPiServer;
using EPiServer.Core;
using MasterLanguageSwitcher.Models;
using MasterLanguageSwitcher.Models.MasterLanguageSwitcher.Models;
using Microsoft.Data.SqlClient;

namespace MasterLanguageSwitcher.Helpers;

public class MasterLanguageSwitcherService : IMasterLanguageSwitcherService
{
    /// <summary>
    /// Used both to classify each id and, inside ChangeMasterForOneAsync, to get the display name
    /// used in result ids.
    /// </summary>
    private readonly IContentLoader _contentLoader;
    private readonly ILogger<MasterLanguageSwitcherService> _logger;
    /// <summary>
    /// Read once from the "EPiServerDB" connection string; the constructor throws if it is absent,
    /// so every method can assume it is set.
    /// </summary>
    private readonly string _connStr;
    /// <summary>
    /// Applied to every SqlCommand here: 900 seconds, or fifteen minutes per statement, which
    /// allows large recursive hierarchy queries.
    /// </summary>
    private const int SqlCommandTimeoutSeconds = 900;

    public MasterLanguageSwitcherService(
        IConfiguration config,
        IContentLoader contentLoader,
        ILogger<MasterLanguageSwitcherService> logger)
    {
        _contentLoader = contentLoader;
        _connStr = config.GetConnectionString("EPiServerDB")
                   ?? throw new InvalidOperationException("Missing connection string 'EPiServerDB'.");
        _logger = logger;
    }

    /// <summary>
    /// Produces one SwitchOperationResult per batch of twenty ids and then a last one with IsFinal
    /// set. Work happens lazily as the caller enumerates, so nothing is changed until enumeration
    /// starts, and stopping early leaves later batches untouched.
    /// </summary>
    public async IAsyncEnumerable<SwitchOperationResult> SwitchAsync(
        MasterLanguageSwitcherOptions options,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken ct = default)
    {
        // A null options object also fails here, because the null-conditional yields null; a zero
        // or negative id is rejected too.
        if (options?.RootContentId is null or <= 0)
            throw new InvalidOperationException("RootContentId is required.");
        if (string.IsNullOrWhiteSpace(options.TargetCulture))
            throw new InvalidOperationException("TargetCulture is required.");

        int rootContentId = options.RootContentId.Value;
        // Normalises the culture name, so "EN-us" becomes "en-US" before it is matched against
        // tblLanguageBranch; an unknown culture name throws here.
        string targetCulture = CultureInfo.GetCultureInfo(options.TargetCulture).Name;
        bool processChildren = options.ProcessChildren;

        var finalResult = new SwitchOperationResult
        {
            TargetCulture = targetCulture,
            RootContentId = rootContentId,
            Recursive = processChildren
        };

        // The connection stays open across yields while the caller handles each batch, and it is
        // disposed when enumeration ends or the enumerator is disposed.
        await using var cn = new SqlConnection(_connStr);
        await cn.OpenAsync(ct);

        // Returns null when no tblLanguageBranch row has this LanguageID, which stops the run
        // before any data is changed.
        int? targetLangNid = await GetLanguageBranchNidAsync(cn, null, targetCulture, ct);
        if (targetLangNid == null)
            throw new InvalidOperationException($"Language '{targetCulture}' is not enabled (tblLanguageBranch).");

        // Build full page hierarchy upfront so we can batch it.
        List<int> targetPageIds = processChildren
            ? await GetHierarchyIdsAsync(cn, null, rootContentId, ct)
            : [rootContentId];

        // Track processed IDs across batches to avoid duplicates.
        var processedIds = new HashSet<int>();

        // With 45 ids the loop runs three times, covering indices 0-19, 20-39 and 40-44.
        const int pageBatchSize = 20;

        for (int pageBatchStart = 0; pageBatchStart < targetPageIds.Count; pageBatchStart += pageBatchSize)
        {
            var pageBatch = targetPageIds.Skip(pageBatchStart).Take(pageBatchSize).ToList();

            var batchResult = new List<PageWithBlocksResult>();
            var batchMedia = new List<ContentChangeResult>();

            foreach (int pageId in pageBatch)
            {
                // HashSet.Add returns false for an id already seen, including a block that an
                // earlier page's softlinks already reached.
                if (!processedIds.Add(pageId))
                    continue; // Already processed in an earlier batch.

                // A failed lookup leaves content null, which ClassifyContent maps to Unknown, so
                // that id falls through both branches below and appears in no result.
                _contentLoader.TryGet(new ContentReference(pageId), out IContent? content);
                var contentType = ClassifyContent(content);

                // Media is reported in its own list rather than under a page, both for this batch
                // and in the final result.
                if (contentType == ContentTypeCategory.Media)
                {
                    try
                    {
                        var changeResult = await ChangeMasterForOneAsync(cn, null, pageId, targetLangNid.Value, ct);
                        batchMedia.Add(changeResult);
                        finalResult.Media.Add(changeResult);
                        Tally(finalResult, changeResult);
                    }
                    catch (Exception ex)
                    {
                        var failedResult = new ContentChangeResult
                        {
                            ContentId = pageId.ToString(),
                            Action = ContentChangeAction.Failed,
                            Message = $"Media failed: {ex.Message}"
                        };
                        batchMedia.Add(failedResult);
                        finalResult.Media.Add(failedResult);
                        finalResult.Failed++;
                    }
                    continue;
                }

                // Ids classified as Block or Unknown are neither changed nor reported by this
                // loop; a block is released so that a later page's softlinks can still change it.
                if (contentType == ContentTypeCategory.Block)
                    processedIds.Remove(pageId);
                if (contentType == ContentTypeCategory.Page)
                {
                    var pagePackage = new PageWithBlocksResult();
                    // A failure on the page itself is recorded and the block lookup still runs, so
                    // the page's blocks can change even if the page did not.
                    try
                    {
                        var changeResult = await ChangeMasterForOneAsync(cn, null, pageId, targetLangNid.Value, ct);
                        pagePackage.Page = changeResult;
                        Tally(finalResult, changeResult);
                    }
                    catch (Exception ex)
                    {
                        pagePackage.Page = new ContentChangeResult
                        {
                            ContentId = pageId.ToString(),
                            Action = ContentChangeAction.Failed,
                            Message = $"Page failed: {ex.Message}"
                        };
                        finalResult.Failed++;
                    }

                    try
                    {
                        // Covers blocks linked from this page and, recursively, from those blocks,
                        // not blocks linked from descendant pages, which get their own pass.
                        var nestedBlockIds = await GetAllNestedBlockIdsAsync(cn, null, pageId, ct);
                        foreach (var blockId in nestedBlockIds)
                        {
                            // A block shared by several pages is changed and reported only under
                            // the first page that reaches it.
                            if (!processedIds.Add(blockId))
                                continue; // Already processed.

                            try
                            {
                                var changeResult = await ChangeMasterForOneAsync(cn, null, blockId, targetLangNid.Value, ct);
                                pagePackage.Blocks.Add(changeResult);
                                Tally(finalResult, changeResult);
                            }
                            catch (Exception ex)
                            {
                                pagePackage.Blocks.Add(new ContentChangeResult
                                {
                                    ContentId = blockId.ToString(),
                                    Action = ContentChangeAction.Failed,
                                    Message = $"Block failed: {ex.Message}"
                                });
                                finalResult.Failed++;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        pagePackage.Blocks.Add(new ContentChangeResult
                        {
                            ContentId = "N/A",
                            Action = ContentChangeAction.Failed,
                            Message = $"Block lookup failed: {ex.Message}"
                        });
                        finalResult.Failed++;
                    }

                    batchResult.Add(pagePackage);
                    finalResult.Pages.Add(pagePackage);
                }
            }

            // Yield this batch result immediately (pages + their blocks + any orphan media in this batch).
            var batchYield = new SwitchOperationResult
            {
                TargetCulture = finalResult.TargetCulture,
                RootContentId = finalResult.RootContentId,
                Recursive = finalResult.Recursive,
                Switched = finalResult.Switched,
                Converted = finalResult.Converted,
                Skipped = finalResult.Skipped,
                Failed = finalResult.Failed,
                Pages = batchResult,
                Media = batchMedia,
                BatchStart = pageBatchStart,
                BatchEnd = pageBatchStart + pageBatch.Count - 1
            };
            // Counters are copied from finalResult and so are running totals, while Pages and
            // Media hold only this batch. BatchStart and BatchEnd are indices into targetPageIds,
            // not content ids: the third batch of 45 ids gives 40 and 40 + 5 - 1 = 44.
            yield return batchYield;
        }

        // The final result carries every page package and media entry from all batches plus the
        // same totals, and IsFinal lets the caller tell it apart from batch results.
        finalResult.IsFinal = true;
        yield return finalResult;
    }

    /// <summary>
    /// Order matters only if a type derives from more than one of these bases; null and any other
    /// IContent map to Unknown.
    /// </summary>
    private static ContentTypeCategory ClassifyContent(IContent? content)
    {
        if (content is PageData)
            return ContentTypeCategory.Page;
        if (content is BlockData)
            return ContentTypeCategory.Block;
        if (content is MediaData)
            return ContentTypeCategory.Media;
        return ContentTypeCategory.Unknown;
    }

    /// <summary>
    /// Actions outside these four cases leave every counter unchanged.
    /// </summary>
    private static void Tally(SwitchOperationResult result, ContentChangeResult item)
    {
        switch (item.Action)
        {
            case ContentChangeAction.Switched: result.Switched++; break;
            case ContentChangeAction.Converted: result.Converted++; break;
            case ContentChangeAction.SkippedAlreadyMaster: result.Skipped++; break;
            case ContentChangeAction.Failed: result.Failed++; break;
        }
    }

    // MASTER CHANGE (fast): update tblContent + existing tblContentProperty + tblContentLanguage + tblWorkContent
    private async Task<ContentChangeResult> ChangeMasterForOneAsync(
        SqlConnection cn, SqlTransaction? tx, int contentId, int targetLangNid, CancellationToken ct)
    {
        // Content the loader cannot resolve is reported as Failed without touching the database.
        _contentLoader.TryGet(new ContentReference(contentId), out IContent? content);
        if (content == null)
            return new ContentChangeResult { ContentId = contentId.ToString(), Action = ContentChangeAction.Failed, Message = "Not an IContent." };

        // Null means either no tblContent row for the id or a null master column; both are
        // reported as Failed.
        int? prevLangNid = await GetPrevMasterLanguageNidAsync(cn, tx, contentId, ct);
        if (!prevLangNid.HasValue)
            return new ContentChangeResult { ContentId = $"{content.Name} ({contentId})", Action = ContentChangeAction.Failed, Message = "Content not found." };

        // Skipping here avoids the conversion branch, which would otherwise move rows from a
        // branch onto the same branch.
        if (prevLangNid == targetLangNid)
        {
            _logger.LogDebug("Content {Id}: already master nid {Nid}. Skipping.", contentId, targetLangNid);
            return new ContentChangeResult { ContentId = $"{content.Name} ({contentId})", Action = ContentChangeAction.SkippedAlreadyMaster, Message = "Already master." };
        }

        // Decides between only moving the master pointer and relabelling the existing master's
        // rows as the target language.
        bool targetExists = await TargetVersionExistsAsync(cn, tx, contentId, targetLangNid, ct);

        if (targetExists)
        {
            // Both language versions already exist: just switch the master pointer in tblContent.
            string updateContentMasterSql = @"UPDATE tblContent
                                SET fkMasterLanguageBranchID = @target
                                WHERE pkID = @id AND fkMasterLanguageBranchID = @prev;";
            // The @prev condition means the row changes only if its master is still the branch
            // read above.
            await ExecNonQueryAsync(cn, tx, updateContentMasterSql, ct,
                new SqlParameter("@target", SqlDbType.Int) { Value = targetLangNid },
                new SqlParameter("@id", SqlDbType.Int) { Value = contentId },
                new SqlParameter("@prev", SqlDbType.Int) { Value = prevLangNid.Value });

            return new ContentChangeResult
            {
                ContentId = $"{content.Name} ({contentId})",
                Action = ContentChangeAction.Switched,
                Message = "Switched master."
            };
        }
        else
        {
            // Target version doesn't exist yet. The four updates run in one transaction, so a failure
            // or cancellation part-way leaves none of them applied.
            await using var conversionTx = (SqlTransaction)await cn.BeginTransactionAsync(ct);
            // Step 1: Point the master language in tblContent at the target branch.
            string updateContentMasterSql = @"UPDATE tblContent
                                   SET fkMasterLanguageBranchID = @target
                                   WHERE pkId = @id;";
            await ExecNonQueryAsync(cn, conversionTx, updateContentMasterSql, ct,
                new SqlParameter("@target", SqlDbType.Int) { Value = targetLangNid },
                new SqlParameter("@id", SqlDbType.Int) { Value = contentId });
            
            // Move the old master's data (tblContentProperty) to the new target language branch.
            string moveDataSql = @"UPDATE tblContentProperty
                                SET fkLanguageBranchID = @target
                                WHERE fkContentID = @id AND fkLanguageBranchID = @prev;";
            // After this and the next two updates, the rows that belonged to the previous master
            // branch belong to the target branch, so the previous language no longer has a version
            // for this item.
            await ExecNonQueryAsync(cn, conversionTx, moveDataSql, ct,
                new SqlParameter("@target", SqlDbType.Int) { Value = targetLangNid },
                new SqlParameter("@id", SqlDbType.Int) { Value = contentId },
                new SqlParameter("@prev", SqlDbType.Int) { Value = prevLangNid.Value });

            // We also move the language version rows (tblContentLanguage) of the old master version.
            string updateContentLanguageSql = @"UPDATE tblContentLanguage
                                SET fkLanguageBranchID = @target
                                WHERE fkContentID = @id AND fkLanguageBranchID = @prev;";
            await ExecNonQueryAsync(cn, conversionTx, updateContentLanguageSql, ct,
                new SqlParameter("@target", SqlDbType.Int) { Value = targetLangNid },
                new SqlParameter("@id", SqlDbType.Int) { Value = contentId },
                new SqlParameter("@prev", SqlDbType.Int) { Value = prevLangNid.Value });

            // Same for tblWorkContent (Edit / Draft scenarios)
            string updateWorkContentSql = @"UPDATE tblWorkContent
                                SET fkLanguageBranchID = @target
                                WHERE fkContentID = @id AND fkLanguageBranchID = @prev;";
            await ExecNonQueryAsync(cn, conversionTx, updateWorkContentSql, ct,
                new SqlParameter("@target", SqlDbType.Int) { Value = targetLangNid },
                new SqlParameter("@id", SqlDbType.Int) { Value = contentId },
                new SqlParameter("@prev", SqlDbType.Int) { Value = prevLangNid.Value });
            await conversionTx.CommitAsync(ct);
            return new ContentChangeResult
            {
                ContentId = $"{content.Name} ({contentId})",
                Action = ContentChangeAction.Converted,
                Message = "Converted to target language."
            };
        }
    }

    // returns hierarchy ids including root
    private static async Task<List<int>> GetHierarchyIdsAsync(SqlConnection cn, SqlTransaction? tx, int pageId, CancellationToken ct)
    {
        // Returns an empty list if the root id has no tblContent row, in which case SwitchAsync
        // yields only the final result.
        var ids = new List<int>();

        // Fast recursive CTE: start from @page_id and collect descendants
        const string sql = @"WITH content AS (
                                    SELECT Parent.pkID, Parent.fkParentID
                                    FROM tblContent AS Parent
                                    WHERE Parent.pkID = @page_id
                                    UNION ALL
                                    SELECT Child.pkID, Child.fkParentID
                                    FROM tblContent AS Child
                                    INNER JOIN content ON Child.fkParentID = content.pkID
                                    WHERE Child.fkParentID IS NOT NULL
                                )
                                SELECT pkID
                                FROM content
                                ORDER BY pkID;";

        // Results are ordered by pkID, not by tree depth, so a child can be processed in an
        // earlier batch than its parent. A tree deeper than SQL Server's default recursion limit
        // of 100 makes this query throw.
        await using var cmd = new SqlCommand(sql, cn, tx);
        cmd.CommandTimeout = SqlCommandTimeoutSeconds;
        cmd.Parameters.Add(new SqlParameter("@page_id", SqlDbType.Int) { Value = pageId });

        await using var rdr = await cmd.ExecuteReaderAsync(ct);
        while (await rdr.ReadAsync(ct))
            ids.Add(rdr.GetInt32(0));

        return ids;
    }

    // nested blocks referenced from ANY content under rootOwner (softlinks)
    private static async Task<List<int>> GetAllNestedBlockIdsAsync(SqlConnection cn, SqlTransaction? tx, int rootOwnerId, CancellationToken ct)
    {
        // Starts from softlinks owned by the root, keeps only referenced rows whose ContentType is
        // 1, and repeats from each found item as a new owner. DISTINCT removes items reached by
        // several paths; a reference loop hits the default recursion limit and throws, which the
        // caller reports as a block lookup failure.
        const string sql = @"
    WITH refs AS (
        SELECT 
            c.pkID,
            c.ContentGUID
        FROM tblContent c
        INNER JOIN tblContentSoftlink s
            ON c.ContentGUID = s.fkReferencedContentGUID
        WHERE s.fkOwnerContentID = @root
          AND c.ContentType = 1

        UNION ALL

        SELECT
            c2.pkID,
            c2.ContentGUID
        FROM tblContent c2
        INNER JOIN tblContentSoftlink s2
            ON c2.ContentGUID = s2.fkReferencedContentGUID
        INNER JOIN refs r
            ON s2.fkOwnerContentID = r.pkID
        WHERE c2.ContentType = 1
    )
    SELECT DISTINCT pkID FROM refs;
    ";

        await using var cmd = new SqlCommand(sql, cn, tx);
        cmd.CommandTimeout = SqlCommandTimeoutSeconds;
        cmd.Parameters.Add(new SqlParameter("@root", SqlDbType.Int) { Value = rootOwnerId });

        var ids = new List<int>();
        await using var rdr = await cmd.ExecuteReaderAsync(ct);
        while (await rdr.ReadAsync(ct))
            ids.Add(rdr.GetInt32(0));

        return ids;
    }



    private static async Task<int?> GetLanguageBranchNidAsync(SqlConnection cn, SqlTransaction? tx, string languageBranch, CancellationToken ct)
    {
        // ExecuteScalar reads the first column of the first row and returns null when no row
        // matches.
        const string sql = @"SELECT pkID FROM tblLanguageBranch WHERE LanguageID = @lang";
        await using var cmd = new SqlCommand(sql, cn, tx);
        cmd.CommandTimeout = SqlCommandTimeoutSeconds;
        cmd.Parameters.Add(new SqlParameter("@lang", SqlDbType.NVarChar, 20) { Value = languageBranch });
        var obj = await cmd.ExecuteScalarAsync(ct);
        return obj == null || obj == DBNull.Value ? null : Convert.ToInt32(obj);
    }

    private static async Task<int?> GetPrevMasterLanguageNidAsync(SqlConnection cn, SqlTransaction? tx, int contentId, CancellationToken ct)
    {
        // The value read here becomes @prev in the updates, identifying which branch's rows get
        // relabelled.
        const string sql = @"SELECT fkMasterLanguageBranchID FROM tblContent WHERE pkId = @id";
        await using var cmd = new SqlCommand(sql, cn, tx);
        cmd.CommandTimeout = SqlCommandTimeoutSeconds;
        cmd.Parameters.Add(new SqlParameter("@id", SqlDbType.Int) { Value = contentId });
        var v = await cmd.ExecuteScalarAsync(ct);
        return v == null || v == DBNull.Value ? null : Convert.ToInt32(v);
    }

    private static async Task<bool> TargetVersionExistsAsync(SqlConnection cn, SqlTransaction? tx, int contentId, int targetLangNid, CancellationToken ct)
    {
        const string sql = @"SELECT COUNT(*) FROM tblContentLanguage WHERE fkContentID = @id AND fkLanguageBranchID = @target";
        await using var cmd = new SqlCommand(sql, cn, tx);
        cmd.CommandTimeout = SqlCommandTimeoutSeconds;
        cmd.Parameters.Add(new SqlParameter("@id", SqlDbType.Int) { Value = contentId });
        cmd.Parameters.Add(new SqlParameter("@target", SqlDbType.Int) { Value = targetLangNid });
        // COUNT(*) always returns one int row, so the cast holds even when no language row exists.
        int count = (int)await cmd.ExecuteScalarAsync(ct);
        return count > 0;
    }


    /// <summary>
    /// Returns the number of affected rows.
    /// </summary>
    private static async Task<int> ExecNonQueryAsync(SqlConnection cn, SqlTransaction? tx, string sql, CancellationToken ct, params SqlParameter[] parameters)
    {
        await using var cmd = new SqlCommand(sql, cn, tx);
        cmd.CommandTimeout = SqlCommandTimeoutSeconds;
        cmd.Parameters.AddRange(parameters);
        return await cmd.ExecuteNonQueryAsync(ct);
    }

    /// <summary>
    /// Only Page and Media lead to changes in SwitchAsync; Block is used there to keep hierarchy
    /// blocks out of both branches.
    /// </summary>
    private enum ContentTypeCategory
    {
        Page,
        Block,
        Media,
        Unknown
    }
}
