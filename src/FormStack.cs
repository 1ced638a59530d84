/*
 * An ordered stack of form types stored in a dictionary keyed by position, from 0 to count-1, with
 * the top at count-1. Reading from an empty stack or past its end returns FormType.Location
 * instead of throwing.
 */
using System;
using System.Collections.Generic;

class FormStack
{
	private int count;

	private Dictionary<int, FormType> items = new Dictionary<int, FormType>();

	public int Count
	{
		get
		{
			return this.count;
		}
	}

	public void Clear()
	{
		this.items.Clear();
		this.count = 0;
	}

	public void Push(FormType item)
	{
		this.items[this.count] = item;
		this.count++;
	}

	/// <summary>
	/// Inserts after index and shifts later items up one slot; an index at or past the top is
	/// clamped to count-1, which appends. For [A,B,C], PushAfter(X,0) gives [A,X,B,C].
	/// </summary>
	public void PushAfter(FormType item, int index)
	{
		int num = this.count;

		if (index >= num)
		{
			index = num - 1;
		}

		while (index + 1 < num)
		{
			this.items[num] = this.items[num - 1];
			num--;
		}

		this.items[index + 1] = item;
		this.count++;
	}

	public FormType Pop()
	{
		if (this.items.Count > 0)
		{
			this.count--;
			FormType result = this.items[this.count];
			this.items.Remove(this.count);
			return result;
		}

		return FormType.Location;
	}

	public FormType Peek()
	{
		if (this.count > 0)
		{
			return this.items[this.count - 1];
		}

		return FormType.Location;
	}

	public FormType PeekAt(int index)
	{
		if (this.count > index)
		{
			return this.items[index];
		}

		return FormType.Location;
	}

	/// <summary>
	/// Removes one matching entry, moves each higher item down one slot and drops the last key, so
	/// removing B from [A,B,C] leaves [A,C].
	/// </summary>
	public void Remove(FormType item)
	{
		int num = -1;

		foreach (int current in this.items.Keys)
		{
			if (EqualityComparer<FormType>.Default.Equals(this.items[current], item))
			{
				num = current;
				break;
			}
		}

		if (num != -1)
		{
			this.items.Remove(num);
			this.count--;

			while (this.count > num)
			{
				this.items[num] = this.items[num + 1];
				num++;
			}

			this.items.Remove(this.count);
		}
	}

	public bool Contains(FormType item)
	{
		foreach (int current in this.items.Keys)
		{
			if (EqualityComparer<FormType>.Default.Equals(this.items[current], item))
			{
				return true;
			}
		}

		return false;
	}
}
