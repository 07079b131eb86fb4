/*
 * Builds and searches an in-memory tree of remote folders. FolderTreeBuilder starts at the
 * account's default root folder and, for each folder, asks the server for its subfolders and
 * recurses, optionally keeping only subfolders whose titles match a regex. Each FolderNode links
 * to its parent and its children, and FullPath is built by walking up the Parent chain. The
 * extension methods search a tree depth-first by id or title, or mark a node's ancestors as
 * expanded.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel.Core.Authentication;
using ZenneNor.Public.Ajax;
using ZenneNor.Public.Ajax.Folders;
using System.Linq;

namespace ZenneNor.CyleVel.Core.RemoteFolders
{
    public static class FolderNodeExtensions
    {
        /// <summary>
        /// Depth-first search returning the first match: the node itself, then each child in list
        /// order, then that child's subtree. Returns null if nothing matches.
        /// </summary>
        public static FolderNode FindNodeById(this FolderNode node, string id)
        {
            if (node.Folder.Id == id) return node;

            foreach (FolderNode child in node.Children)
            {
                if (child.Folder.Id == id) return child;

                FolderNode find = FindNodeById(child, id);
                if (find != null) return find;
            }

            return null;
        }

        /// <summary>
        /// Same search order as FindNodeById, but compares titles. Titles need not be unique, so
        /// the first matching folder in that order wins.
        /// </summary>
        public static FolderNode FindNodeByTitle(this FolderNode node, string title)
        {
            if (node.Folder.Title == title) return node;

            foreach (FolderNode child in node.Children)
            {
                if (child.Folder.Title == title) return child;

                FolderNode find = FindNodeByTitle(child, title);
                if (find != null) return find;
            }

            return null;
        }

        /// <summary>
        /// Marks the given node and every ancestor up to the root as expanded.
        /// </summary>
        static void ExpandParentsInternal(FolderNode node)
        {
            node.IsExpanded = true;

            if (node.Parent != null)
                ExpandParentsInternal(node.Parent);
        }
        /// <summary>
        /// Starts at the parent, so every ancestor is expanded but the node itself keeps its
        /// IsExpanded value. A root node is left unchanged.
        /// </summary>
        public static void ExpandParents(this FolderNode node)
        {
            if (node.Parent != null)
                ExpandParentsInternal(node.Parent);
        }
    }


    public class FolderNode
    {
        public bool IsExpanded { get; set; }
        public bool IsSelected { get; set; }
        public FolderNode Parent { get; set; }
        public List<FolderNode> Children { get; set; }
        public Folder Folder { get; set; }

        /// <summary>
        /// A node without a Folder is shown as "/".
        /// </summary>
        public string Title
        {
            get
            {
                if (Folder != null)
                    return Folder.Title;

                return "/";
            }
        }


        /// <summary>
        /// Joins the titles from the root down, with "/" between them. The separator is skipped
        /// only when the parent path is exactly "/". For example, a root titled "Store" with child
        /// "Docs" gives "Store/Docs", while a Folder-less root with child "Docs" gives "/Docs".
        /// </summary>
        public string FullPath
        {
            get
            {
                if (this.Parent == null) return this.Title;

                string result = this.Parent.FullPath;

                if (result != "/")
                    result += "/";

                return result + this.Title;
            }
        }

        public override string ToString()
        {
            return this.Title;
        }
    }

    public class FolderTreeBuilder
    {
        private readonly FolderMapping folderMapping;

        public FolderTreeBuilder(FolderMapping folderMapping)
        {
            this.folderMapping = folderMapping;
        }

        /// <summary>
        /// Resolves the account's default root folder id, which is cached by
        /// InfostoreDefaultFolder, and then builds the whole tree below it.
        /// </summary>
        public FolderNode BuildDefaultFolderTree(Regex filter = null)
        {
            string rootFolderId = InfostoreDefaultFolder.GetDefaultRootFolderId(this.folderMapping);
            return BuildFolderTree(rootFolderId, filter);
        }


        /// <summary>
        /// Checks the node, then all of its direct children, and only then recurses into each child
        /// in order. It compares full paths, so the first node with an equal path wins. Returns
        /// null if none match.
        /// </summary>
        public FolderNode FindFolder(FolderNode root, string remotePath)
        {
            if (root.FullPath == remotePath) return root;

            // Bad if there are more than one sub-folders with same name.
            FolderNode find = root.Children.Find(x => x.FullPath == remotePath);
            if (find != null) return find;

            foreach (FolderNode child in root.Children)
            {
                FolderNode subnodeFind = FindFolder(child, remotePath);
                if (subnodeFind != null) return subnodeFind;
            }

            return null;
        }

        private FolderNode BuildFolderTree(string folderId, Regex filter = null)
        {
            return BuildFolderTree(folderId, parent: null, folder: null, filter: filter);
        }

        /// <summary>
        /// When no Folder is passed, as for the root, it is fetched from the server. The filter is
        /// tested only on subfolder titles, so the root is always kept. A subfolder that fails the
        /// filter is dropped together with its whole subtree. Each node costs one subfolder
        /// request.
        /// </summary>
        private FolderNode BuildFolderTree(string folderId, FolderNode parent = null, Folder folder = null, Regex filter = null)
        {
            FolderNode result = new FolderNode();
            result.Parent = parent;
            result.Children = new List<FolderNode>();

            if (folder == null)
            {
                FolderGetRequest getFolder = new FolderGetRequest(folderId, "0", Folder.AllColumnIDs);
                IConnectionManager manager = IocContainer.Get<IConnectionManager>();
                FolderGetResponse response = getFolder.GetResponse(manager.GetExecutor(this.folderMapping.Account, true));
                result.Folder = response.Folder;
            }
            else
            {
                result.Folder = folder;
            }

            // Subfolders are looked up by folderId, not by the Folder's own Id.
            Folder[] folders = GetSubFolders(folderId);

            foreach (Folder subFolder in folders)
            {
                if (filter != null)
                    if (!filter.IsMatch(subFolder.Title))
                        continue;

                result.Children.Add(BuildFolderTree(subFolder.Id, result, subFolder, filter));
            }

            return result;
        }

        /// <summary>
        /// Returns an empty array when the response has errors, has no data, or has no rows.
        /// Otherwise each row is parsed into a Folder.
        /// </summary>
        private Folder[] GetSubFolders(string folderId)
        {
            IConnectionManager manager = IocContainer.Get<IConnectionManager>();
            Executor executor = manager.GetExecutor(this.folderMapping.Account, true);
            List<Folder> result = new List<Folder>();
            // The same column list goes into both the request and Folder.FromCSV, so each row's
            // values are read in this order.
            string columns = "1,20,300,301,304,305,314,315";

            SubfolderGetRequest request = new SubfolderGetRequest(folderId, columns);
            SubfolderGetResponse response = request.GetResponse(executor);

            if (response.HasErrors)
                return new Folder[0];

            if (response.Data == null)
                return new Folder[0];

            if (response.Data.Length == 0)
                return new Folder[0];

            foreach (object[] data in response.Data)
            {
                Folder folder = Folder.FromCSV(columns, data);
                result.Add(folder);
            }

            return result.ToArray();
        }
    }
}
