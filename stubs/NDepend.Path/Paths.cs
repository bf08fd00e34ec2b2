// Stand-in for NDepend.Path, the typed file and folder path library, which no package registry serves:
// absolute paths over System.IO, only with the members the program calls. Two paths are equal when
// their full forms match, ignoring case as Windows does.
using System;
using System.IO;

namespace NDepend.Path
{
    public interface IAbsolutePath
    {
        bool Exists { get; }
        IAbsoluteDirectoryPath ParentDirectoryPath { get; }
    }

    public interface IAbsoluteFilePath : IAbsolutePath
    {
        FileInfo FileInfo { get; }
        string FileExtension { get; }
    }

    public interface IAbsoluteDirectoryPath : IAbsolutePath
    {
        IAbsoluteFilePath GetChildFileWithName(string fileName);
        IAbsoluteDirectoryPath GetChildDirectoryWithName(string directoryName);
    }

    public static class PathHelpers
    {
        public static IAbsoluteFilePath ToAbsoluteFilePath(this string path)
        {
            return new AbsoluteFilePath(Full(path));
        }

        public static IAbsoluteDirectoryPath ToAbsoluteDirectoryPath(this string path)
        {
            return new AbsoluteDirectoryPath(Full(path).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar));
        }

        private static string Full(string path)
        {
            if (string.IsNullOrEmpty(path) || !System.IO.Path.IsPathRooted(path))
                throw new ArgumentException("The path is not absolute: " + path);
            return System.IO.Path.GetFullPath(path);
        }

        private abstract class AbsolutePath : IAbsolutePath
        {
            protected readonly string Path;

            protected AbsolutePath(string path)
            {
                Path = path;
            }

            public abstract bool Exists { get; }

            public IAbsoluteDirectoryPath ParentDirectoryPath
            {
                // A path with no parent, such as a drive root, gets null from GetDirectoryName,
                // and this stub then wraps that null instead of failing; NDepend.Path makes having
                // a parent directory a precondition of this property.
                get { return new AbsoluteDirectoryPath(System.IO.Path.GetDirectoryName(Path)); }
            }

            public override string ToString()
            {
                return Path;
            }

            public override bool Equals(object obj)
            {
                var other = obj as AbsolutePath;
                return other != null && other.GetType() == GetType() && string.Equals(other.Path, Path, StringComparison.OrdinalIgnoreCase);
            }

            public override int GetHashCode()
            {
                return StringComparer.OrdinalIgnoreCase.GetHashCode(Path);
            }
        }

        private sealed class AbsoluteFilePath : AbsolutePath, IAbsoluteFilePath
        {
            public AbsoluteFilePath(string path) : base(path)
            {
            }

            public override bool Exists
            {
                get { return File.Exists(Path); }
            }

            public FileInfo FileInfo
            {
                get { return new FileInfo(Path); }
            }

            public string FileExtension
            {
                get { return System.IO.Path.GetExtension(Path); }
            }
        }

        private sealed class AbsoluteDirectoryPath : AbsolutePath, IAbsoluteDirectoryPath
        {
            public AbsoluteDirectoryPath(string path) : base(path)
            {
            }

            public override bool Exists
            {
                get { return Directory.Exists(Path); }
            }

            public IAbsoluteFilePath GetChildFileWithName(string fileName)
            {
                return new AbsoluteFilePath(System.IO.Path.Combine(Path, fileName));
            }

            public IAbsoluteDirectoryPath GetChildDirectoryWithName(string directoryName)
            {
                return new AbsoluteDirectoryPath(System.IO.Path.Combine(Path, directoryName));
            }
        }
    }
}
