/*
 * Loads bitmaps embedded as manifest resources in an assembly. The caller gives either the full
 * resource name or a short name, which gets the assembly's simple name as a prefix. Every failure
 * comes back as null rather than an exception: an empty name, a missing resource, or a stream that
 * cannot be decoded.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;
using System.Reflection;

namespace Garriria.RevitPlugin.Utils
{
    static class ImageUtil
    {
        public static BitmapSource GetEmbeddedImage(String imageFullName)
        {
            // Searches the assembly that contains ImageUtil itself.
            return GetEmbeddedImage(Assembly.GetExecutingAssembly(), imageFullName);
        }

        public static BitmapSource GetEmbeddedImageShortName(Assembly assembly, String imageName)
        {
            try
            {
                if (!string.IsNullOrEmpty(imageName))
                {
                    // Builds the resource name as "<assembly name>.<imageName>"; for assembly
                    // "Foo" and "icon.png" it looks up "Foo.icon.png".
                    Stream stream = assembly.GetManifestResourceStream(String.Format("{0}.{1}", assembly.GetName().Name, imageName));
                    if (stream != null)
                    {
                        return BitmapFrame.Create(stream);
                    }
                }
                return null;
            }
            catch (Exception)
            {
                // Catching every exception means an undecodable stream also yields null.
                return null;
            }
        }

        public static BitmapSource GetEmbeddedImage(Assembly assembly, String imageFullName)
        {
            try
            {
                if (!string.IsNullOrEmpty(imageFullName))
                {
                    Stream stream = assembly.GetManifestResourceStream(imageFullName);
                    if (stream != null)
                    {
                        return BitmapFrame.Create(stream);
                    }
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
