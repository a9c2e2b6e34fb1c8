/*
 * Reads and rewrites a bit mask held in IPod.ReBindListValue, in which each media category owns
 * one or more bits. IsNeedReBindList tests whether all of a category's bits are set.
 * ReCalculateReBindValue clears a category's bits and stores the mask back. ResetReBindListValue
 * rebuilds the whole mask from a list of media types. The same category-to-bit mapping is repeated
 * in all three switches, so changing one category's bits means changing it in each of them to keep
 * the methods consistent.
 */
using LormeMex.Parsers.iTunesDB;

namespace LormeMex.CPod
{
    /// <summary>
    /// rebindlist值计算工具类
    /// 可以根据i设备的修改情况和对应的媒体类型, 计算出最终的rebind_list值
    /// 依据的是MediaInfo在实例化时填充的ReBindListValue值
    /// </summary>
    public static class ReBindListValueTool
    {
        /// <summary>
        /// 判断当前类型是否需要修改rebindlist值
        /// </summary>
        /// <param name="CategoryName">当前需要判断的类名, Category_Music: 音乐</param>
        /// <returns></returns>
        public static bool IsNeedReBindList(IPod Ipod, string CategoryName)
        {
            uint reBindValue = Ipod.ReBindListValue;
            // Category names are matched case-sensitively, and any unlisted name yields false.
            switch (CategoryName)
            {
                case "Category_Music"://音频
                    return (reBindValue & 0x00000002) == 0x00000002;
                case "Category_Movies"://电影
                    return (reBindValue & 0x00000004) == 0x00000004;
                case "Category_MusicVideo"://MV
                    return (reBindValue & 0x00000010) == 0x00000010;
                case "Category_PodCasts"://播客
                    return (reBindValue & 0x00000020) == 0x00000020;
                case "Category_Ringtone"://铃声
                    // 0x160 is 0x100 plus 0x40 plus 0x20, so this needs the iTunesU and PodCasts
                    // bits set as well. For example, 0x160 gives true, but 0x120 gives false
                    // because 0x40 is clear.
                    return (reBindValue & 0x00000160) == 0x00000160;
                case "Category_TVShow"://电视节目
                    return (reBindValue & 0x00000008) == 0x00000008;
                case "Category_Audiobook"://有声读物
                    return (reBindValue & 0x00000080) == 0x00000080;
                case "Category_iTunesU":
                    return (reBindValue & 0x00000040) == 0x00000040;
                case "Category_iBooks":
                    // 0x320 is 0x200 plus 0x100 plus 0x20, and every one of those bits must be
                    // set.
                    return (reBindValue & 0x00000320) == 0x00000320;
                case "Category_AllMedia":
                    return (reBindValue & 0x00000001) == 0x00000001;
                default:
                    return false;
            }
        }

        /// <summary>
        /// 重新计算rebindlist值, 目前只关注删除媒体类型的值
        /// 媒体类型是多选的
        /// </summary>
        /// <param name="CategoryName"></param>
        public static void ReCalculateReBindValue(IPod Ipod, string CategoryName)
        {
            uint reBindValue = Ipod.ReBindListValue;
            uint ResultValue = 0x00000000;
            // Each mask is the complement of the bits tested in IsNeedReBindList. For example,
            // Music on 0x3 gives 0xFFFFFFFD & 0x3 = 0x1.
            switch (CategoryName)
            {
                case "Category_Music": // 音频
                    ResultValue = 0xFFFFFFFd & reBindValue;
                    break;
                case "Category_Movies": // 电影
                    ResultValue = 0xFFFFFFFb & reBindValue;
                    break;
                case "Category_MusicVideo": // MV
                    ResultValue = 0xFFFFFFEF & reBindValue;       
                    break; 
                case "Category_PodCasts": // 播客
                    ResultValue = 0xFFFFFFdf & reBindValue;  
                    break;
                case "Category_Ringtone": // 铃声
                    // 0xFFFFFE9F is ~0x160, so this also clears the PodCasts and iTunesU bits. For
                    // example, 0x1E3 becomes 0x083.
                    ResultValue = 0xFFFFFE9f & reBindValue;    
                    break;
                case "Category_TVShow": // 电视节目
                    ResultValue = 0xFFFFFFF7 & reBindValue;   
                    break;
                case "Category_Audiobook": // 有声读物
                    ResultValue = 0xFFFFFF7f & reBindValue;      
                    break;
                case "Category_iTunesU":
                    ResultValue = 0xFFFFFFbf & reBindValue;      
                    break;
                case "Category_iBooks":
                    // 0xFFFFFCDF is ~0x320, so this also clears bit 0x20 and bit 0x100, which
                    // Ringtone shares.
                    ResultValue = 0xFFFFFCdF & reBindValue;      
                    break;
                case "Category_AllMedia":
                    ResultValue = 0xFFFFFFFE & reBindValue;
                    break;
                default :
                    // An unknown category stores the value back unchanged.
                    ResultValue = reBindValue;
                    break;
            }
            Ipod.ReBindListValue = ResultValue;
        }


        /// <summary>
        /// 删除后，所以的媒体类型重新修改
        /// </summary>
        /// <param name="Ipod"></param>
        public static void ResetReBindListValue(IPod Ipod, MediaType[] MediaTypes)
        {
            uint ResultValue = 0x00000000;
            // A null or empty array leaves the mask at 0. Otherwise bit 0x1 is always set, even if
            // no listed type matches.
            if (MediaTypes != null && MediaTypes.Length > 0)
            {
                ResultValue = ResultValue | 0x00000001;
                // Bits are only ORed in, so duplicate types change nothing. For example, Audio and
                // Video give 0x1 | 0x2 | 0x4 = 0x7.
                foreach (MediaType item in MediaTypes)
                {
                    switch (item)
                    {
                        case MediaType.TVShow:  //电视节目
                        case MediaType.TVAndMusic:
                            ResultValue = ResultValue | 0x00000008;
                            break;
                        // AudioAndVideo sets only the audio bit 0x2 and not the video bit 0x4,
                        // just as TVAndMusic sets only 0x8.
                        case MediaType.AudioAndVideo: //音频
                        case MediaType.Audio:
                            ResultValue = ResultValue | 0x00000002;
                            break;
                        case MediaType.Video:  //视频
                            ResultValue = ResultValue | 0x00000004;
                            break;
                        case MediaType.Podcast:// 播客
                        case MediaType.VideoPodcast:
                            ResultValue = ResultValue | 0x00000020;
                            break;
                        case MediaType.Audiobook: //有声读物
                            ResultValue = ResultValue | 0x00000080;
                            break;
                        case MediaType.MusicVideo: //MV
                            ResultValue = ResultValue | 0x00000010;
                            break;
                        case MediaType.iTunesUGroup:
                        case MediaType.iTunesU:
                        case MediaType.iTunesUVideo:
                            ResultValue = ResultValue | 0x00000040;
                            break;
                        case MediaType.Ringtone: //铃声
                            ResultValue = ResultValue | 0x00000160;
                            break;
                        case MediaType.Books:
                        case MediaType.PDFBooks:
                            ResultValue = ResultValue | 0x00000320;
                            break;
                        default:
                            break;
                    }
                }
            }
            Ipod.ReBindListValue = ResultValue;
        }
    }
}
