// Stand-in for Malee's ReorderableList: a plain serializable list and its inspector attribute.
using System;
using System.Collections.Generic;

namespace Malee
{
    [Serializable]
    public class ReorderableArray<T> : List<T>
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class ReorderableAttribute : Attribute
    {
        public bool paginate = true;
        public bool sortable = true;
    }
}
