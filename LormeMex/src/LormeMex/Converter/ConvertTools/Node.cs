/*
 * A list node holding one value plus links; Queue chains its nodes through next.
 */
using System;

namespace LormeMex.Converter.ConvertTools
{
    public class Node<T>
    {
        public T data;
        public Node<T> next;
        public Node<T> prior;

        public Node()
        {
            prior = null;
            next = null;
            data = default(T);
        }
    }
}
