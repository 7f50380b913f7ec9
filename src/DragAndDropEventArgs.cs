using System;

namespace MelraBex
{
    /// <summary>
    /// 드래그 이벤트 발생시 넘겨줄 인자
    /// </summary>
    public class DragAndDropEventArgs : EventArgs
    {
        private int _startIndex;
        private int _endIndex;
        /// <summary>
        /// 드래그 시작 Index를 Get 함
        /// </summary>
        public int StartIndex
        {
            get
            {
                return _startIndex;
            }
        }
        /// <summary>
        /// 드래그 종료 Index를 Get 함
        /// </summary>
        public int EndIndex
        {
            get
            {
                return _endIndex;
            }
        }
        /// <summary>
        /// 드래그 시작 Index, 종료 Index를 parameter 로 드래그 이벤트의 arg 를 만듬.
        /// </summary>
        /// <param name="startIndex"></param>
        /// <param name="endindex"></param>
        public DragAndDropEventArgs(int startIndex, int endindex)
        {
            _startIndex = startIndex;
            _endIndex = endindex;
        }
    }
}
