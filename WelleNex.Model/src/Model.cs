/*
 * Result_Model is a response envelope of status code, message, untyped data, a count and a page
 * count, each stored in its own backing field through setters that do no checking. Its
 * constructors differ only in how many of these they fill; fields left out keep their defaults (0
 * for numbers, null for message and data). ResultModel<T> adds a typed payload beside the untyped
 * Data, so one response can carry both.
 */
namespace WelleNex.Model
{
    /// <summary>
    /// 返回数据类
    /// </summary>
    public class Result_Model
    {
        /// <summary>
        /// Backing fields for the properties below; nothing validates them, so any status code or
        /// message is accepted as given.
        /// </summary>
        private int _Status;
        private string _Message;
        private object _Data;
        private int _Count;
        private int _Page_Count;
        /// <summary>
        /// 状态码
        /// </summary>
        public int Status
        {
            set
            {
                this._Status = value;
            }
            get
            {
                return this._Status;

            }
        }

        /// <summary>
        /// 提示信息
        /// </summary>
        public string Message
        {
            set
            {
                this._Message = value;
            }
            get
            {
                return this._Message;
            }
        }
        /// <summary>
        /// Data数据
        /// </summary>
        public object Data
        {
            set
            {
                this._Data = value;
            }
            get
            {
                return this._Data;
            }
        }
        /// <summary>
        /// 数量
        /// </summary>
        public int Count
        {
            set
            {
                this._Count = value;
            }
            get
            {
                return this._Count;
            }
        }
        /// <summary>
        /// 总页数
        /// </summary>
        public int Page_Count
        {
            set
            {
                this._Page_Count = value;
            }
            get
            {
                return this._Page_Count;
            }
        }
        /// <summary>
        /// Leaves Status, Count and Page_Count at 0 and Message and Data at null.
        /// </summary>
        public Result_Model() { }
        public Result_Model(int _status, string _message)
        {
            this.Status = _status;
            this.Message = _message;
        }
        /// <param name="_status">状态码</param>
        /// <param name="_message">提示信息</param>
        /// <param name="_data">返回信息</param>
        public Result_Model(int _status, string _message, object _data)
        {
            this.Status = _status;
            this.Message = _message;
            this.Data = _data;
        }
        /// <param name="_status">状态码</param>
        /// <param name="_message">提示信息</param>
        /// <param name="_data">返回信息</param>
        /// <param name="_count">数量</param>
        public Result_Model(int _status, string _message, object _data, int _count)
        {
            this.Status = _status;
            this.Message = _message;
            this.Data = _data;
            this.Count = _count;
        }
        /// <param name="_status">状态码</param>
        /// <param name="_message">提示信息</param>
        /// <param name="_data">返回信息</param>
        /// <param name="_count">数量</param>
        public Result_Model(int _status, string _message, System.Collections.ArrayList _data, int _count)
        {
            // Behaves the same as the object overload; an ArrayList argument binds here because it
            // is the more specific match, and it is stored in Data unchanged.
            this.Status = _status;
            this.Message = _message;
            this.Data = _data;
            this.Count = _count;
        }
        /// <param name="_status">状态码</param>
        /// <param name="_message">提示信息</param>
        /// <param name="_data">返回信息</param>
        /// <param name="_count">数量</param>
        /// <param name="_page_count">总页数</param>
        public Result_Model(int _status, string _message, object _data, int _count, int _page_count)
        {
            this.Status = _status;
            this.Message = _message;
            this.Data = _data;
            this.Count = _count;
            // Sets the field directly instead of through Page_Count; the setter only assigns, so
            // the effect is the same. This is the only constructor that sets a page count.
            this._Page_Count = _page_count;
        }
    }
    /// <summary>
    /// 返回数据类
    /// </summary>
    public class ResultModel<T> : Result_Model
    {
        /// <summary>
        /// 用于返回的数据源
        /// </summary>
        public T ResultData { set; get; }
        /// <summary>
        /// Each derived constructor first runs the base parameterless constructor, so Data and
        /// Count stay at their defaults unless assigned; there is no parameterless constructor on
        /// this type.
        /// </summary>
        public ResultModel(int _status, string _message)
        {
            this.Status = _status;
            this.Message = _message;
        }
        public ResultModel(int _status, string _message, T resultData)
        {
            this.Status = _status;
            this.Message = _message;
            this.ResultData = resultData;
        }
        /// <summary>
        /// ResultData and Data are separate slots: this overload fills the typed payload and the
        /// untyped object independently, and Count remains 0.
        /// </summary>
        public ResultModel(int _status, string _message, T resultData, object _data)
        {
            this.Status = _status;
            this.Message = _message;
            this.ResultData = resultData;
            this.Data = _data;
        }
    }
}
