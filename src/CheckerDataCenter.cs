/*
 * Keeps the add-in's per-document checking state around a CheckerDocumentCenter, which holds
 * paragraph order, positions and content hashes. Paragraph adds, inserts and updates first refresh
 * that center and the paragraph's hyperlink list. Then, when needCheck allows and the paragraph
 * starts within checkEachLimit, the text is saved as a snapshot in waitForChecked and its client
 * ID is queued: inserts and priority updates go on a stack, appends and plain updates on a FIFO
 * queue. getReadyToCheck drains both in batches of up to 10, stack first, and checkRetry puts a
 * failed batch back. Client and server IDs are mapped both ways, and server IDs of removed
 * paragraphs collect until getdeletedParagraphServerIDs drains them.
 */
using checker_wps_addin.Utils;
using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Word;
using System.Linq;

namespace checker_wps_addin.Component
{
    public class CheckerDataCenter
    {
        /// <summary>
        /// Same value as getDocumentParagraphSize: the number of paragraphs the document center
        /// tracks.
        /// </summary>
        public int paragraphCount { get { return documentCenter.size(); } }
        private CheckerDocumentCenter documentCenter;
        /// <summary>
        /// Exposes the current center; init replaces it, so a reference taken earlier keeps
        /// pointing at the old instance.
        /// </summary>
        public CheckerDocumentCenter pDocumentCenter { get { return documentCenter; } }
        private bool initFinished;
        /// <summary>
        /// Character offset limit: a paragraph whose range starts beyond it is never queued. It is
        /// 0 until set, so before setCheckEachLimit only a paragraph starting at offset 0 can be
        /// queued.
        /// </summary>
        private int checkEachLimit;
        private bool exceededDailyLimit;
        public static readonly int validContentLenThreshold = 4;
        /// <summary>
        /// Kept in both directions by updateIDMap; a missing client entry reads as server ID 0,
        /// which getServerId turns into null.
        /// </summary>
        private Dictionary<string, long> clientIDToServerID = new Dictionary<string, long>();
        private Dictionary<long, string> serverIDToClientID = new Dictionary<long, string>();
        /// <summary>
        /// Server IDs of removed paragraphs, without duplicates, held until
        /// getdeletedParagraphServerIDs returns and empties them.
        /// </summary>
        private ICollection<string> deleteParagraphServerIDs = new LinkedList<string>();
        private Queue<string> commonQueue = new Queue<string>();
        /// <summary>
        /// A stack despite its name: the last client ID pushed is the first one served, ahead of
        /// everything in commonQueue.
        /// </summary>
        private Stack<string> priorityQueue = new Stack<string>();
        /// <summary>
        /// Latest text snapshot per client ID. A queued ID is only served while it has an entry
        /// here, so repeated or outdated queue entries are skipped.
        /// </summary>
        private Dictionary<string, ParagraphItem> waitForChecked = new Dictionary<string, ParagraphItem>();
        /// <summary>
        /// Per client ID, the paragraph's hyperlinks with start and end relative to the paragraph's
        /// range start, rebuilt on every add, insert or update.
        /// </summary>
        private Dictionary<string, ICollection<HyperlinkInfo>> allParagraphHyperlinks = new Dictionary<string, ICollection<HyperlinkInfo>>();
        // 存储最近可访问上一个索引
        private int lastVisiblePostionIndex = -1;

        public CheckerDataCenter()
        {
            this.documentCenter = new CheckerDocumentCenter();
        }

        //设置初始化状态
        public void setInitStatus(bool status)
        {
            initFinished = status;
        }

        public bool getInitStatus()
        {
            return initFinished;
        }

        public void setCheckEachLimit(int checkEachLimit)
        {
            this.checkEachLimit = checkEachLimit;
        }

        public int getCheckEachLimit()
        {
            return checkEachLimit;
        }

        public void setExceededDailyLimit(bool status)
        {
            exceededDailyLimit = status;
        }

        public bool getExceededDailyLimit()
        {
            return exceededDailyLimit;
        }

        /// <summary>
        /// Returns null for a null ID, an ID with no mapping, or a mapping to 0, since TryGetValue
        /// leaves tempId at 0 when the key is absent.
        /// </summary>
        public string getServerId(string clientId)
        {
            if(clientId == null)
            {
                return null;
            }
            string serverId = null;
            long tempId;
            this.clientIDToServerID.TryGetValue(clientId, out tempId);
            if(tempId != 0)
            {
                serverId = tempId.ToString();
            }
            return serverId;
        }

        public string getClientID(long serverID)
        {
            string clientID = null;
            this.serverIDToClientID.TryGetValue(serverID, out clientID);
            return clientID;
        }

        /// <summary>
        /// Overwrites both directions for this pair; an older pairing of either ID stays in the
        /// other map.
        /// </summary>
        public void updateIDMap(long serverID, string clientID)
        {
            this.serverIDToClientID[serverID] = clientID;
            this.clientIDToServerID[clientID] = serverID;
        }

        /// <summary>
        /// Returns the live dictionary, so changes a caller makes alter this object's mapping.
        /// </summary>
        public Dictionary<long, string> getServerIDToClientIDMap()
        {
            return this.serverIDToClientID;
        }

        /// <summary>
        /// Drains the pending list: the second of two back-to-back calls returns an empty array.
        /// </summary>
        public string[] getdeletedParagraphServerIDs()
        {
            string[] array = new string[deleteParagraphServerIDs.Count];
            deleteParagraphServerIDs.CopyTo(array, 0);
            deleteParagraphServerIDs.Clear();
            return array;
        }

        /// <summary>
        /// Skips IDs already pending, so an ID restored by checkRetry is not listed twice.
        /// </summary>
        public void addDeletedParagraphServerIDs(List<string> serverIDs)
        {
            foreach (var serverID in serverIDs)
            {
                if (!deleteParagraphServerIDs.Contains(serverID))
                {
                    deleteParagraphServerIDs.Add(serverID);
                }
            }
        }

        /// <summary>
        /// A paragraph that never received a server ID has nothing to report and is ignored.
        /// </summary>
        private void addDeletedClientParagraphID(string clientID)
        {
            var serverId = getServerId(clientID);
            if (serverId == null)
            {
                return;
            }
            if (!deleteParagraphServerIDs.Contains(serverId))
            {
                deleteParagraphServerIDs.Add(serverId);
            }
        }

        private void enqueueCommonQueue(Microsoft.Office.Interop.Word.Paragraph paragraph, string clientID)
        {
            // Paragraphs starting past the limit get no snapshot and are not marked checked.
            if (paragraph.Range.Start > checkEachLimit)
            {
                return;
            }
            // The snapshot must be stored before queueing, because getReadyToCheck drops any
            // dequeued ID without one.
            this.addWaitForCheckedByParagraph(clientID, paragraph);
            this.commonQueue.Enqueue(clientID);
        }

        public int commonQueueCount()
        {
            return this.commonQueue.Count;
        }

        private void enqueuePriorityQueue(Microsoft.Office.Interop.Word.Paragraph paragraph, string clientID)
        {
            if (paragraph.Range.Start > checkEachLimit)
            {
                return;
            }
            this.addWaitForCheckedByParagraph(clientID, paragraph);
            this.priorityQueue.Push(clientID);
        }

        /// <summary>
        /// Returns null only when both are empty; getReadyToCheck relies on that to stop.
        /// </summary>
        private string dequeueQueue()
        {
            if (priorityQueue.Count > 0)
            {
                return priorityQueue.Pop();
            }else if(commonQueue.Count > 0)
            {
                return commonQueue.Dequeue();
            }

            return null;
        }

        /// <summary>
        /// Saves the paragraph as a snapshot for sending: its client ID, its server ID (null until
        /// updateIDMap maps it), its text without the terminator, and its range start and end.
        /// Queueing the same ID again overwrites its earlier snapshot.
        /// </summary>
        private void addWaitForCheckedByParagraph(string clientID, Microsoft.Office.Interop.Word.Paragraph paragraph)
        {
            Range range = paragraph.Range;
            ParagraphItem item = new ParagraphItem();
            item.clientParagraphId = clientID;
            item.paragraphId = this.getServerId(clientID);
            item.content = range.Text;
            //用range获取段落信息，会包含结尾字符，需要对其进行截取
            // 7：word, \r:wps
            if(item.content[item.content.Length - 1] == 7)
            {
                item.content = item.content.Substring(0, item.content.Length - 1);
            }
            if (item.content[item.content.Length - 1] == '\r')
            {
          
                item.content = item.content.Substring(0, item.content.Length - 1);
                if(item.content.Length == 0)
                {
                    item.content = " ";
                }
            }
            item.paragraphStartIndex = range.Start;
            item.paragraphEndIndex = range.End;
            item.queryCacheByMd5 = true;
            waitForChecked[clientID] = item;
            // 标记文档中段落已检查
            documentCenter.setChecked(clientID);
        }

        /// <summary>
        /// Takes the pending snapshot out, so each snapshot is handed out once; returns null when
        /// the ID has none.
        /// </summary>
        private ParagraphItem GetParagraphItem(string clientID)
        {
            ParagraphItem paragraphItem = null;
            this.waitForChecked.TryGetValue(clientID, out paragraphItem);
            if(paragraphItem != null)
            {
                this.waitForChecked.Remove(clientID);
            }
            return paragraphItem;
        }

        /// <summary>
        /// Returns at most 10 items per call; nothing is dequeued once the batch is full. isEmpty is
        /// true when the call leaves both queues empty.
        /// </summary>
        public ParagraphItem[] getReadyToCheck(out bool isEmpty)
        {
            isEmpty = false;
            List<ParagraphItem> list = new List<ParagraphItem>();
            int requestCount = 10;
            string clientID;
            // IDs without a snapshot, because they were already served or their paragraph was
            // removed, are consumed without counting toward the 10.
            while(requestCount > 0 && !string.IsNullOrEmpty(clientID = dequeueQueue()))
            {
                ParagraphItem paragraphItem = GetParagraphItem(clientID);
                if(paragraphItem != null)
                {
                    requestCount--;
                    list.Add(paragraphItem);
                }
            }
            if (priorityQueue.Count == 0 && commonQueue.Count == 0)
            {
                isEmpty = true;
            }
            return list.ToArray();
        }

        /// <summary>
        /// Puts a failed batch back at the top of the priority stack and restores the deletions
        /// that were drained for that request; constantParagraphIDs is not used. An item whose
        /// paragraph was deleted, or has newer text pending, since the request is not put back.
        /// </summary>
        public void checkRetry(ParagraphItem[] checkParagraphsInfo, List<string> deletedServerIDs, List<string> constantParagraphIDs)
        {
            this.addDeletedParagraphServerIDs(deletedServerIDs);
            // Pushing in array order leaves the batch's last item on top of the stack, so it is
            // served first next time. The reused items keep their original text, positions and
            // server ID.
            foreach (var item in checkParagraphsInfo)
            {
                if (this.waitForChecked.ContainsKey(item.clientParagraphId) || this.documentCenter.getMd5(item.clientParagraphId) == null)
                {
                    continue;
                }
                this.priorityQueue.Push(item.clientParagraphId);
                this.waitForChecked[item.clientParagraphId] = item;
            }
        }

        /// <summary>
        /// True while at most 100 IDs are queued in total: 60 common plus 40 priority gives true,
        /// 101 gives false. Duplicate and outdated entries count too.
        /// </summary>
        public bool needExpandCheckRect()
        {
            if(commonQueue.Count + priorityQueue.Count <= 100)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Looks at the raw range text, terminator included. A bare terminator or anything under 3
        /// characters, such as "a\r", is never checked; any other paragraph is checked only if
        /// changed is true.
        /// </summary>
        private bool needCheck(Microsoft.Office.Interop.Word.Paragraph paragraph, bool changed)
        {
            string contentStr = paragraph.Range.Text;
            if (contentStr.Equals("\r") || contentStr.Equals("\a") || contentStr.Equals("\r\a"))
            {
                return false;
            }
            if (contentStr.Length < 3)
            {
                return false;
            }
            return changed;
        }

        /// <summary>
        /// Shifts the stored start and end of the paragraph at this position and of every one after
        /// it by offset; snapshots already in waitForChecked keep their old positions.
        /// </summary>
        public void updateBellowStartIndex(int index, int offset)
        {
            this.documentCenter.updateOffset(index, offset);
        }

        /// <summary>
        /// Looks up the client ID by position and delegates; the returned ID lets the caller follow
        /// up on the same paragraph.
        /// </summary>
        public string updatePriorityParagraph(int index, Microsoft.Office.Interop.Word.Paragraph paragraph)
        {
            string clientID = this.documentCenter.getClientID(index);
            this.updatePriorityParagraph(clientID, paragraph);
            return clientID;
        }

        /// <summary>
        /// Same as the client-ID overload, but also tells the caller whether the text hash changed.
        /// </summary>
        public string updatePriorityParagraph(int index, Microsoft.Office.Interop.Word.Paragraph paragraph, out bool changed)
        {
            string clientID = this.documentCenter.getClientID(index);
            this.documentCenter.update(clientID, paragraph, out changed);
            this.setParagraphHyperlinks(paragraph, clientID);
            if (needCheck(paragraph, changed))
            {
                this.enqueuePriorityQueue(paragraph, clientID);
            }
            return clientID;
        }

        /// <summary>
        /// A new paragraph counts as changed, so it is queued whenever needCheck's text rules and
        /// the offset limit allow.
        /// </summary>
        public string insertPriorityParagraph(int index, Microsoft.Office.Interop.Word.Paragraph paragraph)
        {
            string clientID = documentCenter.insert(index, paragraph);
            this.setParagraphHyperlinks(paragraph, clientID);
            if (needCheck(paragraph, true))
            {
                this.enqueuePriorityQueue(paragraph, clientID);
            }
            return clientID;
        }

        public void updatePriorityParagraph(string clientID, Microsoft.Office.Interop.Word.Paragraph paragraph)
        {
            bool changed;
            this.documentCenter.update(clientID, paragraph, out changed);
            this.setParagraphHyperlinks(paragraph, clientID);
            if (needCheck(paragraph, changed))
            {
                this.enqueuePriorityQueue(paragraph, clientID);
            }
        }

        /// <summary>
        /// Appends to the end of the tracked list and, like insert, treats the paragraph as
        /// changed, but uses the FIFO queue.
        /// </summary>
        public void addParagraph(Microsoft.Office.Interop.Word.Paragraph paragraph)
        {
            string clientID = documentCenter.add(paragraph);
            this.setParagraphHyperlinks(paragraph, clientID);
            if (needCheck(paragraph, true))
            {
                this.enqueueCommonQueue(paragraph, clientID);
            }
        }

        /// <summary>
        /// Unlike updatePriorityParagraph, the changed flag is not passed on, so the paragraph is
        /// queued again even when its hash is unchanged.
        /// </summary>
        public void updateParagraph(string clientID, Microsoft.Office.Interop.Word.Paragraph paragraph)
        {
            bool changed;
            this.documentCenter.update(clientID, paragraph, out changed);
            this.setParagraphHyperlinks(paragraph, clientID);
            if (needCheck(paragraph, true))
            {
                enqueueCommonQueue(paragraph, clientID);
            }
        }

        public int getDocumentParagraphSize()
        {
            return documentCenter.size();
        }

        /// <summary>
        /// Removes positions from startIndex up to but excluding endIndex and returns their client
        /// IDs; an empty or reversed range returns an empty list.
        /// </summary>
        public List<string> removeRange(int startIndex, int endIndex)
        {
            if (startIndex < endIndex)
            {
                return documentCenter.removeRange(startIndex, endIndex);
            }
            return new List<string>();
        }

        public int getIndexInRange(string md5, int startIndex, int endIndex)
        {
            return documentCenter.getIndexInRange(md5, startIndex, endIndex);
        }

        /// <summary>
        /// Queues each removed paragraph's server ID for reporting and drops its pending snapshot,
        /// so any queue entry left for it is skipped by getReadyToCheck.
        /// </summary>
        public void removedDeletedParagraphs(List<string> deletedParagraphIDs)
        {
            foreach(var clientID in deletedParagraphIDs)
            {
                this.addDeletedClientParagraphID(clientID);
                this.waitForChecked.Remove(clientID);
            }
        }

        /// <summary>
        /// Hashes the raw range text with its terminator, the same input the document center
        /// hashes, so the result can be compared with stored hashes.
        /// </summary>
        public string getMD5OfParagraph(Microsoft.Office.Interop.Word.Paragraph paragraph)
        {
            if(paragraph == null)
            {
                return null;
            }
            return StringUtil.getMd5String(paragraph.Range.Text);
        }

        /// <summary>
        /// Returns -1 when no tracked paragraph has this text and -2 when several share it.
        /// </summary>
        public int indexOfParagraph(Microsoft.Office.Interop.Word.Paragraph paragraph)
        {
            string md5 = this.getMD5OfParagraph(paragraph);
            if (string.IsNullOrEmpty(md5))
            {
                return -1;
            }
            return documentCenter.indexOfMD5(md5);
        }

        public string getClientIDBySequenceIndex(int sequenceIndex)
        {
            return documentCenter.getClientID(sequenceIndex);
        }

        public List<string> clientIDsOfMD5(string md5)
        {
            return documentCenter.clientIDsOfMD5(md5);
        }

        public bool isChecked(string clientID)
        {
            return documentCenter.getChecked(clientID);
        }

        /// <summary>
        /// Clears an existing list in place instead of replacing it, so a collection returned
        /// earlier by getParagraphHyperlinks shows the new links. Example: for a paragraph starting
        /// at 100, a link ranging from 110 to 140 is stored as 10 to 40.
        /// </summary>
        public void setParagraphHyperlinks(Microsoft.Office.Interop.Word.Paragraph paragraph, string clientID)
        {
            Hyperlinks links = paragraph.Range.Hyperlinks;
            if (allParagraphHyperlinks.ContainsKey(clientID))
            {
                allParagraphHyperlinks[clientID].Clear();
            }
            else
            {
                allParagraphHyperlinks[clientID] = new LinkedList<HyperlinkInfo>();
            }
            int pStart = paragraph.Range.Start;
            foreach (Microsoft.Office.Interop.Word.Hyperlink link in links)
            {
                HyperlinkInfo hyperlinkInfo = new HyperlinkInfo();
                hyperlinkInfo.start = link.Range.Start - pStart;
                hyperlinkInfo.end = link.Range.End - pStart;
                hyperlinkInfo.content = link.Range.Text;
                allParagraphHyperlinks[clientID].Add(hyperlinkInfo);
            }
        }

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for an ID whose hyperlinks were never
        /// recorded.
        /// </summary>
        public ICollection<HyperlinkInfo> getParagraphHyperlinks(string paragraphId)
        {
            return this.allParagraphHyperlinks[paragraphId];
        }

        /// <summary>
        /// Turns start and end positions inside a paragraph, where each hyperlink counts as its
        /// visible text, into document positions, where it spans its full range. For each link the
        /// selection reaches, diff (range length minus text length) is added to offset. Reaching
        /// into a link adds diff minus 1 and stops the loop. endOffset holds the part only the end
        /// should get and is subtracted from the start.
        /// </summary>
        public void updateIndexByHyperlinkIndex(string clientId, int pStartIndex, ref int startIndex, ref int endIndex)
        {
            ICollection<HyperlinkInfo> hyperlinkInfos = getParagraphHyperlinks(clientId);
            // startIndex索引偏移的量
            int offset = 0;
            // endIndex偏移的量
            int endOffset = 0;
            foreach (HyperlinkInfo info in hyperlinkInfos)
            {
                // Example with the paragraph at 100 and a link with start 5, end 30 and text
                // length 4, so diff is 21: a selection from 10 to 12 after the link becomes 131 to
                // 133. One from 1 to 3 before it breaks at once and becomes 101 to 103. One from 5
                // to 9 at the link start gets offset and endOffset 20 and becomes 105 to 129.
                int diff = info.end - info.start - info.content.Length;
                if (startIndex + offset >= info.start)
                {
                    if(endIndex + offset <= info.start + info.content.Length)
                    {
                        if(startIndex + offset == info.start)
                        {
                            endOffset += diff - 1;
                        }
                        offset += diff - 1;
                        break;
                    }
                    if (startIndex + offset == info.start)
                    {
                        endOffset += diff;
                    }
                    offset += diff;
                }
                else
                {
                    if(endIndex + offset <= info.start + info.content.Length)
                    {
                        if(endIndex + offset <= info.start)
                        {
                            break;
                        }
                        endOffset += diff - 1;
                        offset += diff - 1;
                        break;
                    }
                    else
                    {
                        endOffset += diff;
                        offset += diff;
                    }
                }
            }                       
            startIndex = startIndex + pStartIndex + offset - endOffset;
            endIndex = endIndex + pStartIndex + offset;
        }

        /// <summary>
        /// When the visible position can't be read (-1), the previous one is reused; before any
        /// successful read this is still -1.
        /// </summary>
        public int getVisiblePosition(IntPtr documentWin, Microsoft.Office.Interop.Word.Window activeWindow)
        {
            int visibleIndex = ComponentUtil.getVisiblePostionInDocument(documentWin, activeWindow);
            // 无法获取可见位置时，沿用上一次的索引
            if(visibleIndex == -1)
            {
                visibleIndex = this.lastVisiblePostionIndex;
            }
            this.lastVisiblePostionIndex = visibleIndex;
            return visibleIndex;
        }

        /// <summary>
        /// Walks the paragraphs in document order and returns only the server IDs that exist, so
        /// the list can be shorter than the paragraph count.
        /// </summary>
        public List<string> getAllSortedServerID()
        {
            List<string> list = new List<string>();
            for(int i = 0; i < documentCenter.size(); i++)
            {
                string clientID = documentCenter.getClientID(i);
                string serverID = this.getServerId(clientID);
                if (!string.IsNullOrEmpty(serverID))
                {
                    list.Add(serverID);
                }
                
            }
            return list;
        }

        public string getLastClientID()
        {
            return documentCenter.getLastClientID();
        }

        /// <summary>
        /// Delegates to strictLastClientID: the last paragraph whose text hash no other paragraph
        /// shares.
        /// </summary>
        public string srtictLastClientID()
        {
            return documentCenter.strictLastClientID();
        }

        public int getLastSequenceIndex()
        {
            return documentCenter.getLastIndex();
        }

        public void removeDirtyData()
        {
            documentCenter.removeDirtyData();
        }

        public int getStartIndexByClientID(string clientID)
        {
            return this.documentCenter.getStartIndex(clientID);
        }

        public int getEndIndexByClientID(string clientID)
        {
            return this.documentCenter.getEndIndex(clientID);
        }

        /// <summary>
        /// Returns -1 both for a position outside the list and for an ID without a node.
        /// </summary>
        public int getStartIndexBySequenceIndex(int index)
        {
            string clientID = this.documentCenter.getClientID(index);
            if (!string.IsNullOrEmpty(clientID))
            {
                return this.getStartIndexByClientID(clientID);
            }
            return -1;
        }

        public string getMd5ByClientID(string clientID)
        {
            return this.documentCenter.getMd5(clientID);
        }

        /// <summary>
        /// Full reset with fresh instances, including a new document center whose client IDs start
        /// from 1 again.
        /// </summary>
        public void init()
        {
            allParagraphHyperlinks = new Dictionary<string, ICollection<HyperlinkInfo>>();
            checkEachLimit = 0;
            clientIDToServerID = new Dictionary<string, long>();
            commonQueue = new Queue<string>();
            deleteParagraphServerIDs = new LinkedList<string>();
            documentCenter = new CheckerDocumentCenter();
            exceededDailyLimit = false;
            initFinished = false;
            lastVisiblePostionIndex = -1;
            priorityQueue = new Stack<string>();
            serverIDToClientID = new Dictionary<long, string>();
            waitForChecked = new Dictionary<string, ParagraphItem>();
        }

        public void printList()
        {
            documentCenter.printPList();
        }

        /// <summary>
        /// Empties only the ID maps, the deletion list, both queues and the hyperlinks. Unlike
        /// init, it keeps the document center, pending snapshots, flags, limit and last visible
        /// position.
        /// </summary>
        public void clear()
        {
            clientIDToServerID.Clear();
            serverIDToClientID.Clear();
            deleteParagraphServerIDs.Clear();
            commonQueue.Clear();
            priorityQueue.Clear();
            allParagraphHyperlinks.Clear();
        }
    }
}
