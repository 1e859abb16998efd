/*
 * Stores up to maxHeapSize items in an array read as a binary tree, where index i has children at
 * 2i + 1 and 2i + 2 and its parent at (i - 1) / 2. Add puts an item at the end and sifts it up.
 * RemoveFirst moves the last item to the root and sifts it down. Swap keeps every item's HeapIndex
 * equal to its slot.
 */
using System;

/// <summary>
/// A binary heap whose top is the item that ranks highest by CompareTo; each item keeps its own
/// place in HeapIndex so Contains and UpdateItem need no search.
/// </summary>
public class Heap<T> where T : IHeapItem<T>
{
    T[] items;
    int currentItemCount;

    public Heap(int maxHeapSize)
    {
        items = new T[maxHeapSize];
    }

    public int Count
    {
        get { return currentItemCount; }
    }

    public void Add(T item)
    {
        // Adding beyond maxHeapSize items throws.
        item.HeapIndex = currentItemCount;
        items[currentItemCount] = item;
        SortUp(item);
        currentItemCount++;
    }

    public T RemoveFirst()
    {
        T firstItem = items[0];
        // RemoveFirst needs at least one item; with none, reading items[-1] throws.
        currentItemCount--;
        items[0] = items[currentItemCount];
        items[0].HeapIndex = 0;
        SortDown(items[0]);
        return firstItem;
    }

    public bool Contains(T item)
    {
        // The index check excludes slots past the end, and Equals confirms the slot still holds
        // this item.
        return item.HeapIndex < currentItemCount && Equals(items[item.HeapIndex], item);
    }

    public void UpdateItem(T item)
    {
        // This only moves the item toward the top, so it suits an item whose rank has risen.
        SortUp(item);
    }

    void SortDown(T item)
    {
        while (true)
        {
            int left = item.HeapIndex * 2 + 1;
            int right = left + 1;
            if (left >= currentItemCount)
            {
                return;
            }
            int swapIndex = left;
            // The swap goes to the higher-ranking child, for example to the right child when the
            // left compares lower.
            if (right < currentItemCount && items[left].CompareTo(items[right]) < 0)
            {
                swapIndex = right;
            }
            if (item.CompareTo(items[swapIndex]) >= 0)
            {
                return;
            }
            Swap(item, items[swapIndex]);
        }
    }

    void SortUp(T item)
    {
        while (item.HeapIndex > 0)
        {
            T parent = items[(item.HeapIndex - 1) / 2];
            if (item.CompareTo(parent) <= 0)
            {
                return;
            }
            Swap(item, parent);
        }
    }

    void Swap(T a, T b)
    {
        items[a.HeapIndex] = b;
        items[b.HeapIndex] = a;
        int index = a.HeapIndex;
        a.HeapIndex = b.HeapIndex;
        b.HeapIndex = index;
    }
}

public interface IHeapItem<T> : IComparable<T>
{
    int HeapIndex { get; set; }
}
