/*
 * Renders sign assemblies, panels and posts as preview bitmaps. Each BuildPreview overload first
 * rejects missing input and gets a MicroStation cell from BuildSignCells or CellCache. It then
 * draws that cell into a 600 by 600 enhanced metafile and converts the metafile to a BitmapImage
 * through a BMP stream. When a step yields null, the overload returns null instead of an image.
 */
using Bentley.Interop.MicroStationDGN;

using System;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

using Dralelin.Properties;
using SignsCommon;

namespace BraviLia
{    
    public class BuildPreviews
    {
        /// <summary>
        /// Size passed to DrawToEnhancedMetafile for every preview; only the constructor sets it,
        /// so all previews are 600 by 600.
        /// </summary>
        private int m_height { get; set; }
        private int m_width { get; set; }
        private BuildSignCells buildSignCells;

        public BuildPreviews()
        {
            m_height = 600;
            m_width = 600;

            buildSignCells = new BuildSignCells();
        }

        private Metafile GetMetafileFromCell(CellElement cell)
        {
            try
            {
                // With deleteEmf set to true, the Metafile owns the returned handle and releases
                // it when disposed in GetBmpImage.
                return new Metafile(new System.IntPtr(cell.DrawToEnhancedMetafile(m_width, m_height, false)), true);
            }
            catch (Exception oErr)
            {
                ORDSignsApp.LogEx(oErr);
            }

            return null;
        }


        public BitmapImage BuildPreview(SignAssembly assembly)
        {
            // An assembly with no panels has nothing to draw, so no cell is built for it.
            if ( assembly == null || assembly.Panels.Count == 0)
            {
                return null;
            }

            CellElement assemblyCell = buildSignCells.BuildAssemblyCell(assembly);

            if (assemblyCell == null)
            {
                return null;
            }

            Metafile assemblyCellMetaFile = GetMetafileFromCell(assemblyCell);

            if (assemblyCellMetaFile == null)
            {
                return null;
            }

            return GetBmpImage(assemblyCellMetaFile);
        }


        public BitmapImage BuildPreview(SignPanel panel)
        {

            if (panel == null || string.IsNullOrWhiteSpace(panel.BlockName))
            {
                return null;
            }
 
            CellElement panelCell = buildSignCells.GetPanelCellWithFields(panel);

            if (panelCell == null)
            {
                return null;
            }

            Metafile panelCellMetaFile = GetMetafileFromCell(panelCell);

            if (panelCellMetaFile == null)
            {
                return null;
            }

            return GetBmpImage(panelCellMetaFile);
        }

        public BitmapImage BuildPreview(SignPost post)
        {
            try
            {
                if (post == null || string.IsNullOrWhiteSpace(post.BlockName))
                {
                    return null;
                }

                // Without a post cell library setting, CellCache is never consulted.
                if (string.IsNullOrWhiteSpace(Settings.Default.userPostBlockLib))
                {
                    return null;
                }



                CellElement postCell = CellCache.GetCellElement(post);

                // The post's State is handed to SetPanelLevel, which takes the cell by ref, before
                // the cell is drawn.
                buildSignCells.SetPanelLevel(ref postCell, post.State);

                Metafile postCellMetaFile = GetMetafileFromCell(postCell);

                return GetBmpImage(postCellMetaFile);
            }



            catch (Exception oErr)
            {
                ORDSignsApp.LogEx(oErr);
            }

            return null;
        }

        public BitmapImage GetBmpImage(Metafile img)
        {

            MemoryStream ms = new MemoryStream();
            // The using disposes the metafile, and so its handle, once it has been written to the
            // stream as BMP.
            using (img)
                img.Save(ms, ImageFormat.Bmp);

            BitmapImage imgsource = new BitmapImage();
            imgsource.BeginInit();
            // OnLoad makes EndInit read the whole stream, so the image does not depend on the
            // stream afterwards.
            imgsource.CacheOption = BitmapCacheOption.OnLoad;
            imgsource.StreamSource = ms;
            imgsource.EndInit();
            return imgsource;
        }



    }
}
