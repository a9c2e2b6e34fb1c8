/*
 * Supplies the album query for a photo library stored in the PhotoAlbum, Photo and PhotoExtras
 * tables, in the column layout the base class reads by index.
 */
using System.Text;
using Mono.Data.Sqlite;

namespace LormeMex.Parsers.Photo
{
    public class Ios4PhotoSqliteDB : AbstractPhotoSqliteDB
    {
        public Ios4PhotoSqliteDB(string dbPath)
            : base(dbPath)
        {
        }
        protected override string CreateAllAlbumSql()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("select a.primaryKey,a.kind,a.title,");
            sb.Append("c.type,c.title,c.captureTime,");
            sb.Append("c.width,c.height,c.thumbnailIndex,");
            sb.Append("c.orientation,c.directory,c.filename,");
            // File size comes from the PhotoExtras row with identifier 3, and IsZDB is the
            // constant 0 for every row.
            sb.Append("c.duration,c.recordModDate,d.value, 0 as IsZDB ");
            sb.Append("from PhotoAlbum a left outer join PhotoAlbumToPhotoJoin b on a.primaryKey = b.left,");
            sb.Append("Photo c, PhotoExtras d ");
            sb.Append("where ");
            sb.Append("b.right = c.primaryKey AND ");
            sb.Append("c. primaryKey = d.foreignKey AND ");
            sb.Append("d.identifier = 3 ");
            // Ordering by album key keeps each album's rows adjacent for the base grouping, and
            // thumbnail index orders the photos inside an album.
            sb.Append("order by a.primaryKey,c.thumbnailIndex");
            return sb.ToString();
        }
    }
}
