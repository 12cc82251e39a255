/*
 * Holds four event values, each stored by the constructor through its property setter. Serial,
 * backed by title, is publicly readable; Ticks, Source and Category have internal getters, so code
 * outside the assembly can set them but not read them.
 */
using System;

public class SerialCreatedEventArgs : EventArgs
{
    string title;
    long ticks;
    string source;
    string category;

    public SerialCreatedEventArgs(
        string title,
        long ticks,
        string source,
        string category )
    {
        Serial = title;
        Ticks = ticks;
        Source = source;
        Category = category;
    }

    public string Serial
    {
        get { return title; }
        set { title = value; }
    }

    public long Ticks
    {
        internal get { return ticks; }
        set { ticks = value; }
    }

    public string Source
    {
        internal get { return source; }
        set { source = value; }
    }

    public string Category
    {
        internal get { return category; }
        set { category = value; }
    }
}
