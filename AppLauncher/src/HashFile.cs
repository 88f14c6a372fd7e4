/*
 * Holds a manifest entry's file name and its relative directory Uri.
 */
using System;

namespace AppLauncher
{
    [Serializable]
    public class HashFile
    {
        public string Name;
        public string Uri;
    }
}
