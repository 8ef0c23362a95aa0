/*
 * A binary min-heap kept in a List, where index i has its parent at (i-1)/2 and its children at
 * 2i+1 and 2i+2. Add puts the new item last and swaps it upward while it is smaller than its
 * parent. DelMin moves the last item to the root and swaps it down with its smaller child.
 */
using System;
using System.Collections.Generic;

public class Heap<T> where T:IComparable
{
    List<T> list = new List<T>();

    public int Count { get { return list.Count; } }

    public Heap()
    {
    }

    public void Clear()
    {
        list.Clear();
    }

    public void Add(T elem)
    {
        list.Add(elem);
        var i = list.Count - 1;
        while (i > 0)
        {
            var p = (i - 1) / 2;
            // Equal items are not swapped, so duplicates stop moving up at the first equal parent.
            if (list[i].CompareTo(list[p]) < 0)
            {
                var tmp = list[i];
                list[i] = list[p];
                list[p] = tmp;
                i = p;
            } else
                break;
        }
    }

    public T DelMin()
    {
        // An empty heap throws ArgumentOutOfRangeException here.
        var minimum = list[0];
        // remove the min
        list[0] = list[list.Count-1];
        list.RemoveAt(list.Count-1);
        for (int i=0; i<list.Count;)
        {
            var child1 = 2 * i + 1;
            var child2 = 2 * i + 2;
            int swap;
            // Picks the smaller child; when there is only a left child it is picked, and when
            // there are no children the sift-down ends.
            if (child2 < list.Count && list[child2].CompareTo(list[child1]) < 0)
                swap = child2;
            else if (child1 < list.Count)
                swap = child1;
            else
                break;

            if (list[i].CompareTo(list[swap]) > 0)
            {
                var tmp = list[i];
                list[i] = list[swap];
                list[swap] = tmp;
            }
            i = swap;
        }

        return minimum;
    }
}
