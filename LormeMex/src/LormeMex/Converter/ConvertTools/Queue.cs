/*
 * First-in, first-out queue over Node objects, with the front kept in head, the back in rear and
 * the item count in length. EnQueue appends after rear, DeQueue removes from head, and InitQueue
 * drops every node at once. It shares a name with the framework's generic Queue but offers Length,
 * EnQueue and DeQueue instead.
 */
using System;
using System.Collections.Generic;

namespace LormeMex.Converter.ConvertTools
{
    public class Queue<T> : IDisposable
    {
        private Node<T> head;
        private int length;
        private Node<T> rear;

        public Queue()
        {
            head = rear = null;
            length = 0;
        }

        public int Length
        {
            get { return length; }
        }

        /// <summary>
        /// On an empty queue it returns default(T), which is null for classes, instead of throwing.
        /// MediaConverter relies on that as its end-of-batch signal.
        /// </summary>
        public T DeQueue()
        {
            if (length > 0)
            {
                var element = head.data;
                head = head.next;
                length--;
                // Clearing rear when the last item leaves lets the next EnQueue start a fresh
                // chain through its rear == null branch.
                if (length == 0)
                {
                    rear = null;
                }
                return element;
            }
            else
            {
                rear = head = null;
                return default(T);
            }
        }

        public void Dispose()
        {
        }

        public void EnQueue(T data)
        {
            if (rear == null)
            {
                rear = new Node<T>();
                head = rear;
                rear.data = data;
                length++;
            }
            else
            {
                if (head == null)
                {
                    head = rear;
                }
                rear.next = new Node<T>();
                rear.next.data = data;
                length++;
                rear = rear.next;
            }
        }

        public void InitQueue()
        {
            head = rear = null;
            length = 0;
        }
    }
}
