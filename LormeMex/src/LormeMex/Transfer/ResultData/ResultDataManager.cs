using System.Collections.Generic;
using System.Windows.Forms;

namespace LormeMex.Transfer.ResultData
{
    public class ResultDataManager
    {
        private static ResultDataManager _instence;
        private int _totalCount;
        private List<ResultModel> _FailedCollection = new List<ResultModel>();
        private List<ResultModel> _skipCollection = new List<ResultModel>();
        private List<ResultModel> _successCollection = new List<ResultModel>();

        #region Method
        /// <summary>
        /// 向Skip集合中添加数据
        /// </summary>
        /// <param name="SkipSource">传进来的数据</param>
        public void AddSkipToCollection(string SkipSource)
        {
            ResultModel _resultModel = new ResultModel() { ResultMessage = SkipSource, Reason = "-2" };
            SkipCollection.Add(_resultModel);
        }

        /// <summary>
        /// 向Skip集合中添加数据并带上原因
        /// </summary>
        /// <param name="SkipSource">传进来的数据</param>
        /// <param name="Reason">原因</param>
        public void AddSkipToCollection(string SkipSource, string Reason)
        {
            ResultModel _resultModel = new ResultModel() { ResultMessage = SkipSource, Reason = Reason };
            SkipCollection.Add(_resultModel);
        }


        /// <summary>
        /// 向Failed集合中添加数据
        /// </summary>
        /// <param name="FailedSource">传进来的数据</param>
        public void AddFailedToCollection(string FailedSource)
        {
            ResultModel _resultModel = new ResultModel() { ResultMessage = FailedSource, Reason = "-1" };
            FailedCollection.Add(_resultModel);
        }

        /// <summary>
        /// 向Failed集合中添加数据并带上原因
        /// </summary>
        /// <param name="FailedSource">传进来的数据</param>
        /// <param name="Reason">原因</param>
        public void AddFailedToCollection(string FailedSource, string Reason)
        {
            ResultModel _resultModel = new ResultModel() { ResultMessage = FailedSource, Reason = Reason };
            FailedCollection.Add(_resultModel);
        }


        /// <summary>
        /// 向Success集合中添加数据
        /// </summary>
        /// <param name="SuccessSource">传进来的数据</param>
        public void AddSuccessToCollection(string SuccessSource)
        {
            ResultModel _resultModel = new ResultModel() { ResultMessage = SuccessSource, Reason = "0" };
            SuccessCollection.Add(_resultModel);
        }

        /// <summary>
        /// 检查集合是否含有Success数据
        /// </summary>
        private bool CheckTransferSuccess()
        {
            double not_succ = SkipCollection.Count + FailedCollection.Count;
            if (TotalCount == 0)
            {
                return false;
            }
            else
            {
                return TotalCount - not_succ > 0;
            }
        }

        /// <summary>
        /// 释放数据
        /// </summary>
        public void ReleaseResultData()
        {
            TotalCount = 0;
            SuccessCollection.Clear();
            FailedCollection.Clear();
            SkipCollection.Clear();
        }

        public static ResultDataManager getInstence()
        {
            if (_instence == null)
            {
                _instence = new ResultDataManager();
                return _instence;
            }
            else
                return _instence;
        }
        #endregion

        #region Property
        /// <summary>
        /// 操作数据的总数
        /// </summary>
        public int TotalCount
        {
            get { return _totalCount; }
            set { _totalCount = value; }
        }

        /// <summary>
        /// 检查集合是否含有Success数据
        /// </summary>
        public bool IsContainsSuccess
        {
            get { return CheckTransferSuccess(); }
        }

        /// <summary>
        /// get只读Skip数据集合
        /// </summary>
        public List<ResultModel> SkipCollection
        {
            get { return _skipCollection; }
        }

        /// <summary>
        /// get只读Failed数据集合
        /// </summary>
        public List<ResultModel> FailedCollection
        {
            get { return _FailedCollection; }
        }

        /// <summary>
        /// get只读Success数据集合
        /// </summary>
        public List<ResultModel> SuccessCollection
        {
            get { return _successCollection; }
        }
        #endregion
    }
}
