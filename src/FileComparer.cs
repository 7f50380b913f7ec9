using System.Collections;
using System.IO;

namespace MelraBex
{
    /// <summary>
    /// File의 이름, 만든날짜, 수정된 날짜를 비교해서 정렬한다.
    /// </summary>
    public class FileComparer : IComparer
    {
        /// <summary>
        /// 정렬 기준
        /// </summary>
        private int _CompareBy;

        public enum CompareBy
        {
            /// <summary>
            /// 파일의 이름을 기준으로 정렬한다.
            /// </summary>
            Name,
            /// <summary>
            /// 파일이 마지막으로 쓰여진(변경된) 일자를 기준으로 정렬한다.
            /// </summary>
            LastWriteTime,
            /// <summary>
            /// 파일이 생성된 일자를 기준으로 정렬한다.
            /// </summary>
            CreationTime,
            /// <summary>
            /// 파일이 마지막으로 액세스된 일자를 기준으로 정렬한다.
            /// </summary>
            LastAccessTime,
            /// <summary>
            /// 파일의 크기를 기준으로 정렬한다.
            /// </summary>
            FileSize
        }
        /// <summary>
        /// 정렬 기준만 넘겨주므로 정렬 역정렬은 각 컨트롤에서 처리해줘야 된다.
        /// </summary>
        /// <param name="compareBy"></param>
        public FileComparer(CompareBy compareBy)
        {
            _CompareBy = (int)compareBy;
        }
        public FileComparer()
        {
        }



        int IComparer.Compare(object x, object y)
        {
            int result = 0;

            FileInfo firstFile = new FileInfo(x.ToString());
            FileInfo secondFile = new FileInfo(y.ToString());

            switch (_CompareBy)
            {
                case (int)CompareBy.LastWriteTime:
                    result = System.DateTime.Compare(firstFile.LastWriteTime, secondFile.LastWriteTime);
                    break;
                case (int)CompareBy.CreationTime:
                    result = System.DateTime.Compare(firstFile.CreationTime, secondFile.CreationTime);
                    break;
                case (int)CompareBy.LastAccessTime:
                    result = System.DateTime.Compare(firstFile.LastAccessTime, secondFile.LastAccessTime);
                    break;
                case (int)CompareBy.FileSize:
                    result = firstFile.Length.CompareTo(secondFile.Length);
                    break;
                case (int)CompareBy.Name:
                default:
                    result = (new CaseInsensitiveComparer()).Compare(firstFile.Name, secondFile.Name);
                    break;
            }
            return result;
        }
    }
}
