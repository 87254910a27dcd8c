using System;
using System.IO;
using System.Linq;
using SharpDX.Direct3D11;

namespace LanlaVan
{
    // new Texture class, modeled on that from the DirectX Tool Kit
    // simpler, no vector outputs, no extras: just load, create, destroy    
    public class TextureM : IDisposable
    {
        public SharpDX.Direct3D11.Texture2D texels;            // allows direct access to texel data
        public SharpDX.Direct3D11.ShaderResourceView ResourceView;       // resource to be bound to a pipeline stage
        public int width;                       //  in pixels
        public int height;
        private bool disposed = false;           // will default to false

        /// <summary>
        /// Empty until LoadTexture succeeds; the size stays zero.
        /// </summary>
        public TextureM()
        {
            ResourceView = null;
            width = 0; height = 0;
        }

        public TextureM(SharpDX.Direct3D11.ShaderResourceView view)
        {
            ResourceView = view;
            // in order to get direct access to the pixel data, need a handle on the raw Texture2D resource
            using (SharpDX.Direct3D11.Resource resource = view.Resource)
            // got to the raw resource
            {
                // have a handle on the current texture; texels keeps it until Dispose
                texels = resource.QueryInterface<SharpDX.Direct3D11.Texture2D>();
                width = texels.Description.Width;
                height = texels.Description.Height;
            }
            // resource disposed
        }
        /// <summary>
        /// Width and height are taken as given rather than read from the view, and texels stays
        /// null, so later release touches only the view.
        /// </summary>
        public TextureM(ShaderResourceView view, int wide, int high)
        {
            ResourceView = view;
            width = wide; height = high;
        }

        public void LoadTexture(Device dev, string filename)
        {
            // any existing resources are released before loading
            if (ResourceView != null)
            {
                ResourceView.Dispose();
                ResourceView = null;
            }
            if (texels != null)
            {
                texels.Dispose();
                texels = null;
            }
            // On a missing file the report is the only signal: texels and ResourceView stay null,
            // while width and height keep their earlier values.
            if (!File.Exists(filename))
            {
                OutputWindow.Report(this, "Unable to open DDS file: {0} ", filename);
            }
            else
            {   // create the raw Texture2D object
                // The raw texture must exist before the view, since the view is built on it; the
                // size comes from its description.
                texels = SharpDX.Direct3D11.Resource.FromFile<SharpDX.Direct3D11.Texture2D>(dev, filename);
                // now create the ShaderResourceView object
                ResourceView = new SharpDX.Direct3D11.ShaderResourceView(dev, texels);
                width = texels.Description.Width;
                height = texels.Description.Height;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Take yourself off the Finalization queue 
            // to prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs only when Dispose was never called, so the GPU objects are still released.
        /// </summary>
        ~TextureM()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            // This guard makes repeated Dispose calls do nothing.
            if (disposed) return;
            if (disposing)
            {
                // Release managed resources.
            }
            // Release unmanaged resources. If disposing is false, 
            // only the following code is executed.
            if (texels != null)
            {
                texels.Dispose();
                texels = null;
            }
            if (ResourceView != null)
            {
                ResourceView.Dispose();
                ResourceView = null;
            }
            // A disposed instance reports a zero size.
            width = 0; height = 0;
            // signal that resources have been released
            disposed = true;
        }

    }
}
