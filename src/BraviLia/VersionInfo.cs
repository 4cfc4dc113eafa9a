/*
 * Reads the company and product names from the running assembly's attributes, falling back to
 * fixed text, and reads the assembly's file version. Also defines tree node types for panels and
 * posts and a view model that hands the post station check to a supplied implementation.
 */
using System;
using System.Linq;

using System.Reflection;
using System.Diagnostics;
using SignsCommon;



namespace BraviLia
{
    public static class ProjectInfo
    {
        public static string companyname
        {
            get
            {
                string retVal = "Sample Highway Agency";
                // The first AssemblyCompanyAttribute is used; without one, the fallback text is
                // returned.
                var attribute = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false).OfType<AssemblyCompanyAttribute>().FirstOrDefault();
                if (attribute == null)
                {
                    //No Company Attribute
                }
                else
                {
                    retVal = attribute.Company;
                }
                return retVal;
            }
        }

        public static string productname
        {
            get
            {
                string retVal = "PeltelinSignsC3D";
                var attribute = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false).OfType<AssemblyProductAttribute>().FirstOrDefault();
                if (attribute == null)
                {
                    //No Product Attribute
                }
                else
                {
                    retVal = attribute.Product;
                }
                return retVal;
            }
        }

        public static string VersionName
        {
            get
            {
                // FileVersion comes from the version resource of the assembly file at Location.
                return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
            }
        }
    }

    public class PanelNode
    {
       

        public int Level { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Nodes nest through Children to form a tree; the collection is not created here, so it is
        /// null until set.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<PanelNode> Children { get; set; }
    }

    public class PostNode
    {


        public int Level { get; set; }
        public string Name { get; set; }

        public System.Collections.ObjectModel.ObservableCollection<PostNode> Children { get; set; }
    }


    public class PostHasStationVM
    {

       /// <summary>
       /// The answer comes entirely from the given IPostHasStation implementation, so callers pick
       /// the check by the object they pass.
       /// </summary>
       public bool PostHasStation(IPostHasStation concreteAction, object post)
        {

            return concreteAction.PostHasStationItemTypeValue(post);
        }
    }
}
