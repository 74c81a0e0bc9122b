/*
 * Tracks the document's paragraphs in order by generated client ID, with a node per ID holding its
 * last known start and end offsets, an MD5 of its raw text and a checked flag. A third map from
 * hash to client IDs lets a paragraph be found by content. Add, insert, update and the remove
 * paths keep it in step with the nodes and drop a hash once no paragraph has it. Lookups by
 * content answer only when the hash is unique, returning -2 or null when several paragraphs share
 * it. Positions are refreshed by update and shifted by updateOffset after edits.
 */
using checker_wps_addin.Utils;
using System.Collections.Generic;
using Microsoft.Office.Interop.Word;

namespace checker_wps_addin.Component
{
    public class CheckerDocumentCenter
    {
        /// <summary>
        /// Paragraph order: position i holds the client ID of the i-th tracked paragraph.
        /// </summary>
        List<string> clientIDList = new List<string>();
        /// <summary>
        /// Never holds an empty list; an absent key means no tracked paragraph has that hash.
        /// </summary>
        Dictionary<string, List<string>> md5ToClientIDs = new Dictionary<string, List<string>>();
        /// <summary>
        /// Static, so ID generation is serialized across instances, while the counter itself
        /// belongs to each instance.
        /// </summary>
        private static readonly object _geneClientIDLock = new object();
        Dictionary<string, PNode> clientIDToNode = new Dictionary<string, PNode>();
        /// <summary>
        /// Last issued ID number; IDs are 1, 2, 3 and so on as strings and are not reused after a
        /// removal or clear.
        /// </summary>
        private long clientIDIndex;

        private string geneClientID()
        {
            lock (_geneClientIDLock)
            {
                this.clientIDIndex += 1;
                return this.clientIDIndex.ToString();
            }
        }

        public int size()
        {
            return this.clientIDList.Count;
        }

        private void addMD5Dictionary(string clientID, string md5)
        {
            // Adds the ID only once, even if called again for the same pair.
            List<string> clientIDs = this.getClientIDs(md5);
            if (clientIDs == null)
            {
                clientIDs = new List<string>();
            }
            if (clientIDs.IndexOf(clientID) == -1)
            {
                clientIDs.Add(clientID);
            }
            md5ToClientIDs[md5] = clientIDs;
        }
        private void removeMD5Dictionary(string clientID, string md5)
        {
            List<string> clientIDs = getClientIDs(md5);
            if (clientIDs == null)
            {
                return;
            }
            if (clientIDs.IndexOf(clientID) != -1)
            {
                clientIDs.Remove(clientID);
            }

            // Dropping the key when its list empties keeps the rule that no empty list is stored.
            if (clientIDs.Count == 0)
            {
                md5ToClientIDs.Remove(md5);
            }
            else
            {
                md5ToClientIDs[md5] = clientIDs;
            }
        }

        private void addNode(PNode node)
        {
            string md5 = node.md5;
            string clientID = node.clientID;
            // Both maps are filled together; removeNode undoes both.
            this.clientIDToNode[clientID] = node;

            this.addMD5Dictionary(clientID, md5);
        }

        /// <summary>
        /// An ID with no node has nothing to remove.
        /// </summary>
        private void removeNode(string clientID)
        {
            PNode node = GetPNode(clientID);
            if (node == null)
            {
                return;
            }
            string md5 = node.md5;
            this.clientIDToNode.Remove(clientID);
            removeMD5Dictionary(clientID, md5);
        }

        private void clearNodes()
        {
            this.clientIDToNode.Clear();
            this.md5ToClientIDs.Clear();
        }

        private List<string> getClientIDs(string md5)
        {
            List<string> clientIDs;
            this.md5ToClientIDs.TryGetValue(md5, out clientIDs);
            return clientIDs;
        }

        /// <summary>
        /// Issues a new client ID and records the range start, end and the hash of Range.Text with
        /// its terminator; isChecked starts false.
        /// </summary>
        private PNode geneNode(Microsoft.Office.Interop.Word.Paragraph paragraph)
        {

            PNode pNode = new PNode();
            Range range = paragraph.Range;
            int startIndex = range.Start;
            int endIndex = range.End;
            string clientId = geneClientID();
            pNode.clientID = clientId;
            pNode.startIndex = startIndex;
            pNode.endIndex = endIndex;
            pNode.md5 = StringUtil.getMd5String(range.Text);
            return pNode;
        }

        private PNode GetPNode(string clientID)
        {
            PNode node;
            this.clientIDToNode.TryGetValue(clientID, out node);
            return node;
        }

        /// <summary>
        /// Returns -1 for an unknown ID; getEndIndex, getMd5 and getChecked likewise return -1,
        /// null and false.
        /// </summary>
        public int getStartIndex(string clientID)
        {
            PNode node = this.GetPNode(clientID);
            if(node == null)
            {
                return -1;
            }
            return node.startIndex;
        }

        public int getEndIndex(string clientID)
        {
            PNode node = this.GetPNode(clientID);
            if (node == null)
            {
                return -1;
            }
            return node.endIndex;
        }

        public string getMd5(string clientID)
        {
            PNode node = this.GetPNode(clientID);
            if (node == null)
            {
                return null;
            }
            return node.md5;
        }

        public bool getChecked(string clientID)
        {
            PNode node = this.GetPNode(clientID);
            if (node == null)
            {
                return false;
            }
            return node.isChecked;
        }

        /// <summary>
        /// Unknown IDs are ignored. The flag is never cleared, not even when update sees changed
        /// text.
        /// </summary>
        public void setChecked(string clientID)
        {
            PNode node = this.GetPNode(clientID);
            if (node == null)
            {
                return;
            }
            node.isChecked = true;
        }

        public string add(Microsoft.Office.Interop.Word.Paragraph paragraph)
        {
            PNode pNode = geneNode(paragraph);
            this.clientIDList.Add(pNode.clientID);
            this.addNode(pNode);
            return pNode.clientID;
        }

        public List<string> addItems(List<Microsoft.Office.Interop.Word.Paragraph> paragraphs)
        {
            List<string> result = new List<string>();
            foreach(var item in paragraphs)
            {
                string clientID = add(item);
                result.Add(clientID);
            }
            return result;
        }

        /// <summary>
        /// Any index at or past the end appends instead: with 3 paragraphs, index 7 adds at
        /// position 3.
        /// </summary>
        public string insert(int index, Microsoft.Office.Interop.Word.Paragraph paragraph)
        {
            if(index >= clientIDList.Count)
            {
                return add(paragraph);
            }
            PNode pNode = geneNode(paragraph);
            this.clientIDList.Insert(index, pNode.clientID);
            this.addNode(pNode);
            return pNode.clientID;
        }

        /// <summary>
        /// Advancing the index keeps the given order: inserting a and b at 2 puts a at 2 and b at
        /// 3.
        /// </summary>
        public List<string> insertItems(int index, List<Microsoft.Office.Interop.Word.Paragraph> paragraphs)
        {
            List<string> result = new List<string>();
            foreach (var item in paragraphs)
            {
                string clientID = insert(index, item);
                result.Add(clientID);
                index += 1;
            }
            return result;
        }


        /// <summary>
        /// Removes the first occurrence of the ID from the order, then its node and hash entry.
        /// </summary>
        public void remove(string clientID)
        {
            this.clientIDList.Remove(clientID);
            this.removeNode(clientID);
        }

        /// <summary>
        /// An end of -1 means through the last paragraph. Example: start 2 and end 5 remove and
        /// return the IDs at positions 2, 3 and 4. The IDs are collected before the list shrinks so
        /// their nodes can be dropped afterward.
        /// </summary>
        public List<string> removeRange(int start, int end = -1)
        {
            if(end == -1)
            {
                end = this.size();
            }
            List<string> removeNodes = new List<string>();
            for(int i = start; i < end; i++)
            {
                string clientID = this.clientIDList[i];
                removeNodes.Add(clientID);
            }
            if (start < this.size())
            {
                this.clientIDList.RemoveRange(start, end - start);
            }
            foreach (var clientID in removeNodes)
            {
                this.removeNode(clientID);
            }
            return removeNodes;
        }

        /// <summary>
        /// Returns every ID that was tracked, in order; the ID counter is not reset, so new IDs
        /// keep counting up.
        /// </summary>
        public List<string> clear()
        {
            List<string> result = new List<string>();
            foreach(var item in clientIDList)
            {
                result.Add(item);
            }
            this.clientIDList.Clear();
            this.clearNodes();
            return result;
        }

        /// <summary>
        /// Returns the first position in [start, end) whose stored hash equals md5, or -1.
        /// </summary>
        public int getIndexInRange(string md5, int start, int end = -1)
        {
            if (end == -1)
            {
                end = size();
            }
            for (var i = start; i < end; i++)
            {
                string clientID = this.clientIDList[i];
                if (GetPNode(clientID).md5.Equals(md5))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Positions are always refreshed. The hash map moves the ID from the old hash to the new
        /// one only when the text hash differs, which is what changed reports.
        /// </summary>
        public void update(string clientID, Microsoft.Office.Interop.Word.Paragraph paragraph, out bool changed)
        {
            PNode node = this.GetPNode(clientID);
            Range range = paragraph.Range;
            int startIndex = range.Start;
            int endIndex = range.End;
            node.startIndex = startIndex;
            node.endIndex = endIndex;
            string md5 = StringUtil.getMd5String(range.Text);
            changed = !md5.Equals(node.md5);
            if (changed)
            {
                removeMD5Dictionary(clientID, node.md5);
                addMD5Dictionary(clientID, md5);

            }
            node.md5 = md5;
        }

        /// <summary>
        /// Shifts every paragraph from startIndex to the end. Example: offset 5 moves a paragraph
        /// stored at 100 to 120 to 105 to 125.
        /// </summary>
        public void updateOffset(int startIndex, int offset)
        {
            for(var i = startIndex; i < this.clientIDList.Count; i++)
            {
                string clientID = this.clientIDList[i];
                PNode node = this.GetPNode(clientID);
                node.startIndex = node.startIndex + offset;
                node.endIndex = node.endIndex + offset;
            }
        }

        /// <summary>
        /// Returns null for an index outside the list, so getLastClientID gives null when nothing
        /// is tracked.
        /// </summary>
        public string getClientID(int index)
        {
            if (index < 0 || index >= this.size())
            {
                return null;
            }
            return this.clientIDList[index];
        }

        public string getLastClientID()
        {
            return this.getClientID(this.getLastIndex());
        }

        /// <summary>
        /// Scans backward for the last paragraph whose hash no other paragraph shares. Example with
        /// hashes A, B, B: positions 2 and 1 are skipped and the ID at 0 is returned. If every hash
        /// is shared, the last ID is returned; with no paragraphs, null.
        /// </summary>
        public string strictLastClientID()
        {
            
            var index = 0;
            for (index = this.clientIDList.Count-1; index >= 0; index--) {
                string clientID = this.clientIDList[index];
                string md5 = this.getMd5(clientID);
                if (!duplicatedMD5(md5)) {
                    break;
            }
            }
            if (index < 0)
            {
                return getClientID(getLastIndex());
            }
            else
            {
                return clientIDList[index];
            }
            
        }

        public int getLastIndex()
        {
            return this.size() - 1;
        }

        /// <summary>
        /// Drops the last ID from the order when it has no node; otherwise does nothing.
        /// </summary>
        public void removeDirtyData()
        {
            string clientID = this.getLastClientID();
            if (string.IsNullOrEmpty(clientID))
            {
                return;
            }
            if (this.GetPNode(clientID) == null)
            {
                this.remove(clientID);
            }
        }

        /// <summary>
        /// Returns the ID only when exactly one paragraph has this hash; null for an empty hash, no
        /// match or several matches.
        /// </summary>
        public string getClientID(string md5)
        {
            if (string.IsNullOrEmpty(md5))
            {
                return null;
            }
            List<string> clientIDs = this.getClientIDs(md5);
            if (clientIDs != null && clientIDs.Count == 1)
            {
                return clientIDs[0];
            }
            return null;
        }

        /// <summary>
        /// Returns -1 for an empty or unknown hash, -2 when several paragraphs share it, and
        /// otherwise the unique paragraph's position.
        /// </summary>
        public int indexOfMD5(string md5)
        {
            if (string.IsNullOrEmpty(md5))
            {
                return -1;
            }
            List<string> clientIDs = this.getClientIDs(md5);
            if (clientIDs == null)
            {
                return -1;
            }
            if (clientIDs.Count == 1)
            {
                string clientID = clientIDs[0];
                return this.clientIDList.IndexOf(clientID);
            }
            else
            {
                return -2;
            }
        }

        public bool duplicatedMD5(string md5)
        {
            return this.clientIDsOfMD5(md5).Count > 1;
        }

        /// <summary>
        /// Returns the stored list itself, not a copy, or a new empty list when no paragraph has
        /// the hash.
        /// </summary>
        public List<string> clientIDsOfMD5(string md5)
        {
            List<string> clientIDs = this.getClientIDs(md5);
            if (clientIDs == null)
            {
                return new List<string>();
            }
            return clientIDs;
        }

        /// <summary>
        /// Writes one console line per paragraph: position, ID, start, end, hash and checked flag.
        /// </summary>
        public void printPList()
        {
            for (var i = 0; i < this.size(); i++)
            {
                string clientID = this.clientIDList[i];
                System.Console.WriteLine(i + " " + clientID + " " + getStartIndex(clientID) + " " + getEndIndex(clientID) + " " + getMd5(clientID) + " " + getChecked(clientID));
            }
        }

        
    }

    /// <summary>
    /// Per-paragraph record; its offsets are as of the last add, insert, update or updateOffset.
    /// </summary>
    class PNode
    {
        public string clientID { get; set; }
        public int startIndex { get; set; }
        public int endIndex { get; set; }
        public string md5 { get; set; }
        public bool isChecked { get; set; }
    }
}
