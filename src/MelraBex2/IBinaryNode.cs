using System.Collections.Generic;

namespace MelraBex2
{
    public interface IBinaryNode<T>
    {
        T Data { get; set; }

        IBinaryNode<T> LeftChild { get; set; }

        IBinaryNode<T> RightChild { get; set; }

        IEnumerable<IBinaryNode<T>> Traverse(IBinaryNode<T> current, IEnumerable<IBinaryNode<T>> recursionData);
    }
}
