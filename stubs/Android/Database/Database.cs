// Stands in for the Android framework (Android.Database): own code written from the app's callers.
using System;

namespace Android.Database
{
    public interface ICursor : Android.Runtime.IJavaObject, IDisposable
    {
        int Count { get; }
        bool MoveToFirst();
        int GetColumnIndex(string columnName);
        int GetInt(int columnIndex);
        string GetString(int columnIndex);
        void Close();
    }
}
