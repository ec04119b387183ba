/*
 * Checks path arithmetic on PathInfo directories and PathWithFilter file paths: routes between
 * directories, parents and names, the kind read from the text, and equality. PathInfo always
 * stands for a directory, so text with or without a trailing slash names the same path.
 */
using MELVALOR.Net;
using MELVALOR.PathString;
using Xunit;

namespace MELVALOR.Tests
{
    public class PathTests
    {
        [Fact]
        public void RouteGoesUpToTheCommonDirectoryThenDown()
        {
            // From /x/a/b/ to /x/c/d: go up twice to the common /x/, then down through c and d.
            Assert.Equal(new[] { "..", "..", "c", "d" }, new PathInfo("/x/a/b/").GetRouteTo(new PathInfo("/x/c/d")));
            Assert.Equal(new[] { "a" }, new PathInfo().GetRouteTo(new PathInfo("/a/")));
            // "/a/b" is a directory here, so reaching /a takes one step up.
            Assert.Equal(new[] { ".." }, new PathInfo("/a/b").GetRouteTo(new PathInfo("/a")));
            // The same directory, written with and without a slash, gives an empty route.
            Assert.Empty(new PathInfo("/a/").GetRouteTo(new PathInfo("/a")));
            // The common part is compared by whole segments, so /a/ and /ab/ share only the root.
            Assert.Equal(new[] { "..", "ab" }, new PathInfo("/a/").GetRouteTo(new PathInfo("/ab/")));
        }

        [Fact]
        public void ParentsAndNames()
        {
            PathInfo dir = new PathInfo("/a/b");
            Assert.Equal("/a/b/", dir.DirectoryPath);
            Assert.Equal("b", dir.Name);
            Assert.Equal(new PathInfo("/a/"), dir.Parent);
            Assert.Equal(new PathInfo(), dir.Parent.Parent);
            // The root has no parent.
            Assert.Null(new PathInfo().Parent);
            Assert.Equal("/", new PathInfo().FullPath);
            Assert.Equal(new PathInfo("/a/b/c/"), new PathInfo(dir, "c"));
            // Adding "/" gives the root instead of appending a segment.
            Assert.Equal(new PathInfo(), new PathInfo(dir, "/"));

            PathWithFilter file = new PathWithFilter("/a/b/f.txt");
            Assert.Equal(dir, file.TargetDirectory);
            Assert.Equal("f.txt", file.TargetName);
            Assert.Equal("/a/b/f.txt", file.TargetPath);
        }

        [Fact]
        public void KindsFollowTheTextAsGiven()
        {
            Assert.Equal(PathKind.Absolute, new PathInfo("/a").Kind);
            Assert.Equal(PathKind.Relative, new PathInfo("a/b").Kind);
            Assert.Equal("a/b", new PathInfo("a/b").RelativePath);
            Assert.Equal(PathKind.Current, new PathInfo("").Kind);

            PathWithFilter name = new PathWithFilter("f.txt");
            Assert.Equal(PathKind.Relative, name.Kind);
            // A bare file name has a Current directory. Adding a directory part makes the
            // directory Relative.
            Assert.Equal(PathKind.Current, name.Directory.Kind);
            Assert.Equal("f.txt", name.FullPath);
            Assert.Equal(PathKind.Relative, new PathWithFilter("d/f.txt").Directory.Kind);
        }

        [Fact]
        public void DirectoriesAreEqualByPath()
        {
            Assert.Equal(new PathInfo("/a/"), new PathInfo("/a"));
            Assert.Equal(new PathInfo("/a/").GetHashCode(), new PathInfo("/a").GetHashCode());
            Assert.NotEqual(new PathInfo("/a/"), new PathInfo("/b/"));
            // The same text as an absolute and as a relative path gives two unequal paths, and a
            // plain string never equals a PathInfo.
            Assert.NotEqual(new PathInfo("/a/"), new PathInfo("a/"));
            Assert.False(new PathInfo("/a/").Equals("/a/"));
        }
    }
}
