/*
 * Supplies the album query for a photo library stored in the Z-prefixed album and asset tables, in
 * the same column layout the base class reads, with IsZDB fixed at 1.
 */
using System.Text;
using Mono.Data.Sqlite;

namespace LormeMex.Parsers.Photo
{
    public class Ios5PhotoSqliteDB : AbstractPhotoSqliteDB
    {
        public Ios5PhotoSqliteDB(string dbPath)
            : base(dbPath)
        {
        }
        protected override string CreateAllAlbumSql()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("select a.Z_PK,a.ZKIND,a.ZTITLE,");
            sb.Append("p.ZKIND,p.ZTITLE,p.ZDATECREATED,");
            sb.Append("p.ZWIDTH,p.ZHEIGHT,p.ZTHUMBNAILINDEX,");
            sb.Append("p.ZORIENTATION,p.ZDIRECTORY,p.ZFILENAME,");
            sb.Append("p.ZDURATION,p.ZMODIFICATIONDATE,p.ZORIGINALFILESIZE,1 as IsZDB ");
            // The subquery joins album links, assets and extra attributes. The outer join keeps
            // albums that have no assets; their rows carry a NULL filename and so become empty
            // albums.
            sb.Append("from ZGENERICALBUM a left outer join ");
            sb.Append("(select b.Z_6ALBUMS, ");
            sb.Append("    c.ZKIND,c.ZTITLE,c.ZDATECREATED, ");
            sb.Append("    c.ZWIDTH,c.ZHEIGHT,c.ZTHUMBNAILINDEX, ");
            sb.Append("    c.ZORIENTATION,c.ZDIRECTORY,c.ZFILENAME, ");
            sb.Append("    D.ZDURATION,c.ZMODIFICATIONDATE,d.ZORIGINALFILESIZE ");
            sb.Append("  from Z_6ASSETS b, ");
            sb.Append("      ZGENERICASSET c, ZADDITIONALASSETATTRIBUTES d ");
            sb.Append("   where ");
            sb.Append("       b.Z_11ASSETS = c.Z_PK AND ");
            sb.Append("  c.ZADDITIONALATTRIBUTES = d.Z_PK) p ");
            sb.Append("on a.Z_PK = p.Z_6ALBUMS ");
            sb.Append("where ");
            // Albums of these kinds are left out of the result entirely.
            sb.Append("a.ZKIND NOT IN (1501,1503,1552,1600,1601,1602,3571,3572,3573) ");
            // Sorting by album key is what the base class's grouping of consecutive rows depends
            // on.
            sb.Append("order by a.Z_PK,p.ZthumbnailIndex");
            return sb.ToString();
        }
    }
}
