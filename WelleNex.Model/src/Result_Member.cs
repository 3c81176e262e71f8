namespace WelleNex.Model
{
    /// <summary>
    /// 返回结果
    /// </summary>
    public class Result_Member
    {
        /// <summary>
        /// 状态类型
        /// </summary>
        private int _status;

        /// <summary>
        /// 返回消息
        /// </summary>
        private string _msg;

        /// <summary>
        /// 返回数据
        /// </summary>
        private object _data;

        /// <summary>
        /// 状态类型
        /// </summary>
        public int status
        {
            get
            {
                return _status;
            }
            set
            {
                _status = value;
            }
        }


        /// <summary>
        /// 返回消息
        /// </summary>
        public string msg
        {
            get
            {
                return _msg;
            }
            set
            {
                _msg = value;
            }
        }


        /// <summary>
        /// 返回数据
        /// </summary>
        public object data
        {
            get
            {
                return _data;
            }
            set
            {
                _data = value;
            }
        }

        /// <summary>
        /// 初始化实体
        /// </summary>
        public Result_Member()
        {

        }

        /// <summary>
        /// 初始化实体
        /// </summary>
        /// <param name="_status">状态</param>
        /// <param name="_message">消息</param>

        public Result_Member(int _status, string _message)
        {
            this.status = _status;

            this.msg = _message;
        }

        /// <summary>
        /// 初始化实体
        /// </summary>
        /// <param name="_status">状态</param>
        /// <param name="_message">消息</param>
        /// <param name="_data">数据</param>
        public Result_Member(int _status, string _message, object _data)
        {
            this.status = _status;

            this.msg = _message;

            this.data = _data;
        }
    }
}
