namespace LormeMex.DataTypes
{
    /// <summary>
    /// 媒体的评分：媒体库中按 0–100 保存，每颗星 20
    /// </summary>
    public class IPodRating
    {
        public IPodRating(int ratingnum)
        {
            Ratingnum = ratingnum;
        }

        /// <summary>
        /// 评分值（0–100）
        /// </summary>
        public int Ratingnum { get; private set; }
    }
}
