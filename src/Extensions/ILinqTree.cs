/*
 * Lets tree-shaped types expose their child nodes and parent node.
 */
using System.Collections.Generic;

namespace Pelretix.Extensions
{
    public interface ILinqTree<T>
    {
        IEnumerable<T> Children();

        T Parent
        {
            get;
        }
    }
}
