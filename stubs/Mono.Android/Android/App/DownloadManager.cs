// Stand-in for android.app.DownloadManager: the system's download service, queried with a cursor
// over its downloads table. This app downloads with WebClient and never enqueues a download, so the
// table the phone keeps holds the downloads of nobody and queries find no row.
using System.Collections.Generic;
using System.Linq;
using Android.Database;

namespace Android.App
{
    public class DownloadManager : Java.Lang.Object
    {
        public const string ActionDownloadComplete = "android.intent.action.DOWNLOAD_COMPLETE";
        public const string ExtraDownloadId = "extra_download_id";
        public const string ColumnId = "_id";
        public const string ColumnStatus = "status";
        public const string ColumnLocalUri = "local_uri";

        static readonly string[] columns = { ColumnId, ColumnStatus, ColumnLocalUri };
        readonly List<object[]> downloads = new List<object[]>();

        public class Query
        {
            internal long[] Ids;

            public Query SetFilterById(params long[] ids)
            {
                Ids = ids;
                return this;
            }
        }

        /// <summary>The rows of the downloads table the query selects.</summary>
        public ICursor InvokeQuery(Query query)
        {
            lock (downloads)
            {
                var rows = downloads.Where(r => query.Ids == null || query.Ids.Contains((long)r[0])).ToList();
                return new RowCursor(columns, rows);
            }
        }
    }

    public enum DownloadStatus
    {
        Pending = 1,
        Running = 2,
        Paused = 4,
        Successful = 8,
        Failed = 16,
    }
}

namespace Android.Database
{
    /// <summary>A cursor over rows of a table, positioned before the first row.</summary>
    public interface ICursor
    {
        bool MoveToFirst();
        int GetColumnIndex(string columnName);
        int GetInt(int columnIndex);
        string GetString(int columnIndex);
        void Close();
    }

    internal sealed class RowCursor : ICursor
    {
        readonly string[] columns;
        readonly List<object[]> rows;
        int position = -1;
        bool closed;

        public RowCursor(string[] columns, List<object[]> rows)
        {
            this.columns = columns;
            this.rows = rows;
        }

        public bool MoveToFirst()
        {
            Check();
            position = 0;
            return rows.Count > 0;
        }

        public int GetColumnIndex(string columnName) => System.Array.IndexOf(columns, columnName);

        public int GetInt(int columnIndex) => System.Convert.ToInt32(Row()[columnIndex]);

        public string GetString(int columnIndex) => Row()[columnIndex]?.ToString();

        public void Close() => closed = true;

        object[] Row()
        {
            Check();
            if (position < 0 || position >= rows.Count)
                throw new Java.Lang.IllegalStateException("Index " + position + " requested, with a size of " + rows.Count);
            return rows[position];
        }

        void Check()
        {
            if (closed)
                throw new Java.Lang.IllegalStateException("attempt to re-open an already-closed object");
        }
    }
}
