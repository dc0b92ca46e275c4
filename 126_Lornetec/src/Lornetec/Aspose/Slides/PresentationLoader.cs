/*
 * Creates, loads and saves Aspose presentations in one place. A single static lock is taken around
 * every load and save, so across the process only one of these operations runs at a time, whatever
 * presentation it touches. Each load also installs a resource callback, unless the caller supplied
 * one, which asks LinkedResourcePolicy whether a linked resource may be fetched and skips it when
 * refused.
 */
using System.IO;
using Aspose.Slides;
using Aspose.Slides.Export;
using Lornetec.Docx.Common;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Aspose.Slides
{
    public static class PresentationLoader
    {
        private static readonly object LockObject = new object();

        public static Presentation ThreadSafeLoad(FilePath path)
        {
            return ThreadSafeLoad(path, new LoadOptions());
        }
        public static Presentation ThreadSafeLoad(FilePath path, LoadOptions loadOptions)
        {
            // This writes into the caller's LoadOptions object, and path loads tie the policy to
            // the folder that holds the file.
            loadOptions.ResourceLoadingCallback ??= new FolderResourceCallback(LinkedResourcePolicy.FolderOf((string)path));
            lock (LockObject)
            {
                return new Presentation((string)path, loadOptions);
            }
        }
        public static Presentation Create()
        {
            // New presentations and stream loads have no folder of their own, so the policy is
            // given null.
            return new Presentation(new LoadOptions { ResourceLoadingCallback = new FolderResourceCallback(null) });
        }

        public static Presentation ThreadSafeLoad(Stream stream, LoadOptions loadOptions)
        {
            loadOptions.ResourceLoadingCallback ??= new FolderResourceCallback(null);
            lock (LockObject)
            {
                return new Presentation(stream, loadOptions);
            }
        }

        public static void ThreadSafeSave(Presentation presentation, string path, SaveFormat format)
        {
            lock (LockObject)
            {
                presentation.Save(path, format);
            }
        }

        public static void ThreadSafeSave(Presentation presentation, string path, SaveFormat format, ISaveOptions options)
        {
            lock (LockObject)
            {
                presentation.Save(path, format, options);
            }
        }

        public static void ThreadSafeSave(Presentation presentation, Stream stream, SaveFormat format, ISaveOptions options)
        {
            lock (LockObject)
            {
                presentation.Save(stream, format, options);
            }
        }

        private sealed class FolderResourceCallback : IResourceLoadingCallback
        {
            private string _folder;

            public FolderResourceCallback(string folder)
            {
                _folder = folder;
            }

            public ResourceLoadingAction ResourceLoading(IResourceLoadingArgs args)
            {
                // Checks the resolved Uri, falling back to OriginalUri when it is empty; Skip
                // tells Aspose not to load that resource.
                if (!LinkedResourcePolicy.MayLoad(string.IsNullOrEmpty(args.Uri) ? args.OriginalUri : args.Uri, _folder))
                {
                    return ResourceLoadingAction.Skip;
                }
                return ResourceLoadingAction.Default;
            }
        }
    }
}
