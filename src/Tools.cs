/*
 * Helpers that turn SIF data cards, read through the SifApi reader, into dictionaries keyed by
 * node, element, section, concept or result case, plus small vector and matrix routines and beam
 * post-processing. Most readers walk a list of ISifData cards, cast fields of each Data array to
 * int, and keep the first card seen for each key, so later duplicates are dropped. Maps built by
 * GetELement, GetELmtRef, GetNodeCoord, GetGECCEN, GetGUNIVEC, GetSCONC and GetSCONMESH are then
 * passed into GetElmtEcc and the internal-force and concept-beam routines, which rebuild each
 * element's local axes and integrate line loads along it. The remaining members log cards and
 * headers, interpolate tables, correlate modes, estimate a buckling load and parse a text matrix
 * file.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using DNV.Sesam.SifApi.Core;
using DNV.Sesam.SifApi.IO;
using MathNet.Numerics;
using MathNet.Numerics.Integration;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;

namespace SINReadAndProcessing
{
    /// <summary>
    /// Every member is static and the class holds no fields, so no state is shared between calls;
    /// callers build the lookup dictionaries with the Get readers and pass them into the geometry
    /// and force routines themselves.
    /// </summary>
    public class Tools
    {
        //Open file 
        public static StreamWriter OpenFile(string Folderpath, string FileDebug)
        {
            // The folder and file name are joined with Path.Combine, so a FileDebug that is itself
            // rooted replaces the folder part entirely.
            string debugfile = Path.Combine(Folderpath, FileDebug);
            FileInfo fileOne = new FileInfo(debugfile);
            // The StreamWriter constructor creates the file or overwrites an existing one; the
            // caller owns the returned writer and must dispose it to release the file.
            StreamWriter x = new StreamWriter(fileOne.FullName);
            // With AutoFlush every write reaches the file at once, so the log stays complete even
            // if the program stops before the writer is closed.
            x.AutoFlush = true;
            return x;
        }
        /// <summary>
        /// Joins Folder and tmp with exactly one backslash between them: "C:\work\" plus "tmp" and
        /// "C:\work" plus "tmp" both give "C:\work\tmp". Only a trailing backslash is checked, so a
        /// folder ending in a forward slash gets a backslash appended. An empty Folder throws
        /// IndexOutOfRangeException when its last character is read.
        /// </summary>
        public static string GetTmpFolderName(string Folder,string tmp) {
            string result;
            char s = Folder[Folder.Length - 1];
            if (s.Equals('\\') == true)
            {
                result = Folder+tmp;
            }
            else {
                result = Folder + @"\" + tmp;
            }
            return result;
        }

        public static string ReWriteResultFile(string Folderpath, string oldModelFile, string newResultfile,StreamWriter logFile)
        {
            // The date header is read separately from the tables and handed to WriteSinFile, so
            // the rewritten file keeps the source model's header values.
            string[] modelData = SinSifWrite.GetModelDate(Folderpath, oldModelFile);
            var tableResults = SinSifWrite.ReadModelData(Folderpath, Folderpath, oldModelFile, logFile);
            // The pair from ReadModelData carries the table of contents per card name as its Key
            // and the card data grouped by SIF index as its Value; both go unchanged to
            // WriteSinFile.
            SortedDictionary<string, ITableOfContents<int>> dataTypestructSTR = tableResults.Key;
            SortedDictionary<string, SortedDictionary<ISifIndex, System.Collections.Generic.List<ISifData>>> tableContent = tableResults.Value;
            //output the Table contents 
            logFile.WriteLine(" - TableofContent: ");
            foreach (KeyValuePair<string, ITableOfContents<int>> x in dataTypestructSTR)
            {
                // One log line per card name with the table entry count and the FirstIndex and
                // SecndIndex values of its table of contents.
                logFile.WriteLine(" dataTypeName: " + x.Key + "   " + x.Value.Count.ToString() + "  MaxIndex1 = " + x.Value.FirstIndex.ToString() + "  MaxIndex2 = " + x.Value.SecndIndex.ToString());
            }
            
            // The final true argument is passed straight to WriteSinFile; its effect is decided
            // there. The returned name is whatever WriteSinFile reports, not necessarily
            // newResultfile as given.
            string resname = SinSifWrite.WriteSinFile(Folderpath, newResultfile, dataTypestructSTR, tableContent, modelData, true);
            return resname;
        }
        /// <summary>
        /// Writes each card as a header "name n:[" with a 1-based counter n, then its Data values
        /// in scientific notation with five decimals, left-aligned in 20-character columns, five
        /// per line, and a closing bracket; seven values give one full line of five and a second
        /// line of two before "]".
        /// </summary>
        public static void WriteSifCardList(string SifCardName , List<ISifData> listOfSifCard, TextWriter logFile)
        {
            int m = 0;
            foreach (ISifData card in listOfSifCard)
            {
                m++;
                logFile.WriteLine(SifCardName + " " + m.ToString() + ":[");
                int n2 = 0;
                foreach (double x in card.Data)
                {
                    logFile.Write(String.Format("{0,-20:E5}", x));
                    n2++;
                    // A newline follows every fifth value and the counter restarts, so when the
                    // value count is a multiple of five the closing bracket ends up alone on its
                    // own line.
                    if (n2 == 5)
                    {
                        logFile.Write("\n");
                        n2 = 0;
                    }
                }
                logFile.WriteLine("]");
            }
        }
        /// <summary>
        /// Same layout as WriteSifCardList, with the card's first text entry placed after the
        /// counter; a card whose TextList is empty throws ArgumentOutOfRangeException.
        /// </summary>
        public static void WriteSifText(string SifCardName,List<ISifData> lSif,TextWriter logFile)
        {
            int m = 0;
            foreach (ISifData card in lSif)
            {
                m++;
                logFile.WriteLine(SifCardName+" " + m.ToString() + ":" + card.TextList[0] + "[");
                int n2 = 0;
                foreach (double x in card.Data)
                {
                    logFile.Write(String.Format("{0,-20:E5}", x));
                    n2++;
                    if (n2 == 5)
                    {
                        logFile.Write("\n");
                        n2 = 0;
                    }
                }
                logFile.WriteLine("]");
            }
        }
        public static void GetConceptName(ISifDataReader model, List<ISifData> lSifTDSCONC,
                   out IDictionary<string, int> ConsNameToId, out IDictionary< int,string> ConsId_Name)
        {
             // GetTabDimensions returns the table sizes and the first entry is taken as the record
             // count; the card name carries a trailing space to make it eight characters long,
             // matching the padded names used with ReadText and ReadAll elsewhere in this class.
             long[] dim = model.GetTabDimensions("TDSCONC ");
            int nconc = (int)dim[0];
            ConsNameToId = new Dictionary<string, int>();
            ConsId_Name = new Dictionary<int, string>();

            // Records are numbered from 1, so the loop runs 1..nconc inclusive and each i is a
            // valid record number.
            for (int i = 1; i <= nconc; i++)
            {
                string lcname; 
                model.ReadText("TDSCONC ", new long[] { i }, out lcname);
                string lcPrcsed = lcname.Trim();
                // Names are trimmed and upper-cased before storing, so callers must upper-case
                // their own names to find a match; "  Beam1 " is stored as "BEAM1".
                string uppercaseName = lcPrcsed.ToUpper();
                // When two records reduce to the same upper-cased name, the lower record number
                // wins because the loop runs upward and later duplicates are skipped.
                if (!(ConsNameToId.ContainsKey(uppercaseName)))
                {
                    ConsNameToId.Add(new KeyValuePair<string, int>(uppercaseName, i));
                }
                // Each i is visited once, so this check always passes and every record number gets
                // a name, even when its name was a duplicate in the other map.
                if (!(ConsId_Name.ContainsKey(i)))
                {
                    ConsId_Name.Add(new KeyValuePair<int, string>(i, uppercaseName));
                }

            }
        }
        /// <summary>
        /// Linear search for the first displacement card whose field 1 equals ILC and field 2
        /// equals Inode. Fields 5..10 hold six components; when ICPX is non-zero, fields 11..16 add
        /// six more. When no card matches the result is a new array of six zeros.
        /// </summary>
        public static double[] GetNodeDisp( List<ISifData> listOfRVNODDIS, int ILC, int Inode, int ICPX)
        {

            foreach (var data in listOfRVNODDIS)
            {
                var resultNodeDisp = data.Data;
                int nloc2 = (int)resultNodeDisp[1];
                int nodeid = (int)resultNodeDisp[2];
                int nrform = (int)resultNodeDisp[3];
                int negind = (int)resultNodeDisp[4];
                // Both branches test the same key; ICPX only decides whether 6 or 12 values are
                // copied from the matching card.
                if (ICPX == 0)
                {
                    if ((ILC == nloc2) && (Inode == nodeid))
                    {
                        return (new double[] { resultNodeDisp[5], resultNodeDisp[6], resultNodeDisp[7], resultNodeDisp[8], resultNodeDisp[9], resultNodeDisp[10] });
                        
                    }
                }
                else
                {
                    if ((ILC == nloc2) && (Inode == nodeid))
                    {
                        return (new double[] { resultNodeDisp[5], resultNodeDisp[6], resultNodeDisp[7], resultNodeDisp[8], resultNodeDisp[9], resultNodeDisp[10],
                        resultNodeDisp[11],resultNodeDisp[12],resultNodeDisp[13],resultNodeDisp[14],resultNodeDisp[15],resultNodeDisp[16]});
                        
                    }
                }
            }
            return(new double[6]);
        }

        public static IDictionary<int,int> GetNodeMap(List<ISifData> listGC)
        {
            // Maps the node index in field 1 to the value in field 2; only these two fields reach
            // the map, and the first card for a node wins.
            IDictionary<int, int> NodeMap = new Dictionary<int, int>();

            foreach (var data in listGC)
            {
                var dataVar = data.Data;
                int idim = (int)dataVar[0];
                int inodind = (int)dataVar[1];
                int ictyp = (int)dataVar[2];
                int NORICNOD = (int)dataVar[3];
                // Make sure not to add nodes twice
                if (!(NodeMap.ContainsKey(inodind)))
                {
                    NodeMap.Add(new KeyValuePair<int, int>(inodind, ictyp));
                }
            }
            return NodeMap;
        }

        //GCOORD
        public static IDictionary<int, double[]> GetNodeCoord(List<ISifData> listGCOORD)
        {
            // Keys the node index (field 1) to a new three-element array of fields 2, 3 and 4. The
            // internal-force and length routines look up this map by the node numbers stored in
            // the element map from GetELement.
            IDictionary<int, double[]> NodeXYZ = new Dictionary<int, double[]>();

            foreach (var data in listGCOORD)
            {
                var dataVar = data.Data;
                int KMESHTYP = (int)dataVar[0];
                int inodind = (int)dataVar[1];
                double[] XYZ = new double[3];
                XYZ[0] = dataVar[2];
                XYZ[1] = dataVar[3];
                XYZ[2] = dataVar[4];
                // Make sure not to add nodes twice
                if (!(NodeXYZ.ContainsKey(inodind)))
                {
                    NodeXYZ.Add(new KeyValuePair<int, double[]>(inodind, XYZ));
                }
            }
            return NodeXYZ;
        }

        //BNBCD
        public static IDictionary<int, int[]> GetBNBCD(List<ISifData> listBNBCD)
        {
            // Stores, for each node index in field 1, a seven-int array built from fields 2..8,
            // each value truncated from double to int.
            IDictionary<int, int[]> BND = new Dictionary<int, int[]>();

            foreach (var data in listBNBCD)
            {
                var dataVar = data.Data;
                int ISTPNOD = (int)dataVar[0];
                int inodind = (int)dataVar[1];
                int ISUPEL = (int)dataVar[2];
                // Index 0 of the stored array holds field 2 and indices 1..6 hold fields 3..8.
                int[] bnd = { ISUPEL, (int)dataVar[3], (int)dataVar[4], (int)dataVar[5], (int)dataVar[6], (int)dataVar[7], (int)dataVar[8] };

                if (!(BND.ContainsKey(inodind)))
                {
                    BND.Add(new KeyValuePair<int, int[]>(inodind, bnd));
                }
            }
            return BND;
        }

        //BNDOF
        public static IDictionary<int, int[]> GetBNDOF(List<ISifData> listOfBNDOF)
        {
            // Each stored array has field 0 entries and is copied from index 0 of Data, so it
            // holds the card fields in their original positions, keyed by field 1.
            IDictionary<int, int[]> NBNDOF = new Dictionary<int, int[]>();

            foreach (var data in listOfBNDOF)
            {
                var dataVar = data.Data;
                int ISTPNOD = (int)dataVar[0];
                int NODIND = (int)dataVar[1];
                // The array length comes from field 0; a card whose field 0 exceeds its Data
                // length throws IndexOutOfRangeException in the copy loop.
                int[] DOF = new int[ISTPNOD];
                for (int i = 0; i < ISTPNOD; i++)
                {
                    DOF[i]=(int)dataVar[i];
                }
                if (!(NBNDOF.ContainsKey(NODIND)))
                {
                    NBNDOF.Add(new KeyValuePair<int, int[]>(NODIND, DOF));
                }
            }
            return NBNDOF;
        }

        //BNTRCOS
        public static IDictionary<int, double[,]> GetBNTRCOS(List<ISifData> listBNTRCOS)
        {
            // Builds a 3x3 matrix per node from fields 2..10 of each card, keyed by field 1.
            IDictionary<int,double[,]> NODTransformD= new Dictionary<int,double[,]>();

            foreach (var data in listBNTRCOS)
            {
                var dataVar = data.Data;
                int ntrans = (int)dataVar[0];
                int inodind = (int)dataVar[1];
                double[,] T = new double[3, 3];
                // Fields fill the matrix column by column: fields 2-4 become column 0, fields 5-7
                // column 1 and fields 8-10 column 2.
                T[0, 0]= dataVar[2];
                T[1, 0] =dataVar[3];
                T[2, 0] = dataVar[4];

                T[0, 1]=dataVar[5];
                T[1, 1]=dataVar[6];
                T[2, 1]=dataVar[7];

                T[0, 2]=dataVar[8];
                T[1, 2]=dataVar[9];
                T[2, 2]=dataVar[10];

                
                // The first matrix seen for a node is kept; later cards for the same node are
                // ignored.
                if (!(NODTransformD.ContainsKey(inodind)))
                {
                    NODTransformD.Add(new KeyValuePair<int, double[,]>(inodind, T));
                }
            }
            return NODTransformD;
        }

        public static void GetRDPOINTSdata(List<ISifData> listOfRDPOINTS, int ELNO,IDictionary<int,double[]> XYZ, out int ISTAT)
        {
            // ISTAT ends as 0 when the dictionary holds exactly inod entries after the points are
            // added, 1 when the count differs, and 2 when no card matched the element. XYZ belongs
            // to the caller and may already contain entries.
            ISTAT = 0;
            // process Point temperature
            foreach (var data in listOfRDPOINTS)
            {
                var dataVar = data.Data;
                int IELNO = (int)dataVar[2];
                int itype = (int)dataVar[4];
                // Only the first card of type code 15 for this element is processed; the method
                // returns right after it.
                if ((ELNO == IELNO) && (itype == 15))
                {
                    int inod = (int)dataVar[5];
                    int icord = (int)dataVar[6];
                    int init = (int)dataVar[7];
                    int ifmt = (int)dataVar[8];
                    // icord packs three two-digit counts as nz*10000 + ny*100 + nx; for example
                    // 20301 gives nz=2, ny=3 and nx=1, so 6 points are expected.
                    int nz = icord / 10000;
                    int ny = (icord % 10000) / 100;
                    int nx = icord % 100;
                    int s = 9 + nx * ny * nz + 3 * inod;
                    for (int iz = 1, ibased = 0; iz <= nz; iz++)
                    {
                        for (int iy = 1; iy <= ny; iy++)
                        {
                            for (int ix = 1; ix <= nx; ix++)
                            {
                                // Each point takes four fields starting at field 9: a point number
                                // followed by x, y and z. ibased moves on by four only after a
                                // point is added to XYZ.
                                int nodeloc = (int)dataVar[9 + ibased];
                                double[] coord = { dataVar[9 + ibased + 1], dataVar[9 + ibased + 2], dataVar[9 + ibased + 3] };
                                if (!(XYZ.ContainsKey(nodeloc)))
                                {
                                    XYZ.Add(nodeloc, coord);
                                    ibased = ibased + 4;
                                }
                            }
                        }
                    }

                    // The comparison uses the whole dictionary, so points added by earlier calls
                    // or already present before this one also count towards the total.
                    if (inod != XYZ.Count)
                    {
                        ISTAT = 1;
                    }
                    return;
                }
            }
            ISTAT = 2;
        }

        public static void GetNSPISPALT(List<ISifData> listOfRDPOINTS, int ELNO,out int NSP,out int ISPALT)
        {
            // Both outputs start at zero; NSP stays 0 when no card matches.
            NSP=0;
            ISPALT = 0;
            // process Point temperature
            foreach (var data in listOfRDPOINTS)
            {
                var dataVar = data.Data;
                // ISPALT is overwritten from field 1 on every card visited, so it holds the
                // matching card's value on a hit and the last card's value when nothing matches.
                ISPALT = (int)dataVar[1];
                int IELNO = (int)dataVar[2];
                int itype = (int)dataVar[4];
                // Matches the first card for element ELNO whose type code is 15 or 18; NSP is
                // taken from field 5 of that card.
                if ((ELNO == IELNO) && ((itype==15) || (itype==18)))
                {
                    NSP = (int)dataVar[5];
                    return;
                }
            }
        }

        public static void GetElmtDIRCOS(List<ISifData> listOfRDPOINTS, out IDictionary<int,int[]> ElmtAdditional, out IDictionary<int, double[]> ElmtDIRCOS)
        {
            // Scans every card with type code 15 and records per element both {field 1, point
            // count} and nine values read after the point block. The first card for an element
            // wins in each map.
            ElmtDIRCOS = new Dictionary<int, double[]>();
            ElmtAdditional = new Dictionary<int, int[]>();
            // process Point temperature
            foreach (var data in listOfRDPOINTS)
            {
                var dataVar = data.Data;
                int ISPALT = (int)dataVar[1];
                int IELNO = (int)dataVar[2];
                int itype = (int)dataVar[4];
                // A fresh dictionary per card, used only to count the distinct point numbers in
                // this card's block.
                IDictionary<int, double[]> XYZ = new Dictionary<int, double[]>();
                double[] elmtdircos= new double[9];
                if (itype == 15)
                {
                    int inod = (int)dataVar[5];
                    int icord = (int)dataVar[6];
                    int init = (int)dataVar[7];
                    int ifmt = (int)dataVar[8];
                    // Same packed grid encoding as in GetRDPOINTSdata: icord = nz*10000 + ny*100 +
                    // nx.
                    int nz = icord / 10000;
                    int ny = (icord % 10000) / 100;
                    int nx = icord % 100;
                    int ibased = 0;
                    for (int iz = 1; iz <= nz; iz++)
                    {
                        for (int iy = 1; iy <= ny; iy++)
                        {
                            for (int ix = 1; ix <= nx; ix++)
                            {
                                int nodeloc = (int)dataVar[9 + ibased];
                                double[] coord= {dataVar[9 + ibased + 1], dataVar[9 + ibased + 2], dataVar[9 + ibased + 3] };
                                if (!(XYZ.ContainsKey(nodeloc)))
                                {
                                    XYZ.Add(nodeloc, coord);
                                    ibased = ibased + 4;
                                }
                            }
                        }
                    }
                    int[] additional = { ISPALT, inod };                    
                    // The element's additional entry is added only when the number of distinct
                    // points found equals the declared count in field 5.
                    if( (inod == XYZ.Count) && !(ElmtAdditional.ContainsKey(IELNO)))
                    {
                        ElmtAdditional.Add(IELNO, additional);
                    }
                    // s sits one before the first of the nine values so that i from 1 to 9 lands
                    // on them; with nx=ny=nz=1 and inod=1, s is 12 and fields 13..21 are read.
                    int s = 9 + nx * ny * nz + 3 * inod -1;
                    // When field 8 is not positive the nine values stay zero, and the zero array
                    // is still stored for the element.
                    if (ifmt>0)
                    {
                        for (int i = 1; i <= 9; i++)
                        {
                            elmtdircos[i-1] = dataVar[s + i];
                        }
                    }

                    if (!(ElmtDIRCOS.ContainsKey(IELNO)))
                    {
                        ElmtDIRCOS.Add(IELNO, elmtdircos);
                    }
                }
            }
        }


        //Get element forces 
        public static IDictionary<int,double[]> GetFORCES(IDictionary<int,IDictionary<int,ISifData>> listOfRVFORCES,int ILC,int ELNO, int CPLX, int NSP, out int ifound)
        {
            IDictionary<int,double[]> Forces=new Dictionary<int,double[]>();
            // ifound stays -1 and an empty map comes back when the element or the result case is
            // missing from the nested map.
            ifound = -1;
            IDictionary<int, ISifData> elmdata0;
            if (!(listOfRVFORCES.TryGetValue(ELNO, out elmdata0)))
            {
                return Forces;
            }
            else
            {
                ISifData data;
                if (!(elmdata0.TryGetValue(ILC, out data)))
                {
                    return Forces;
                }
                else
                {
                    ifound = 1;
                    var dataVar = data.Data;

                    int ic = 5;
                    // Each point takes 6 values for real results and 12 when CPLX is non-zero.
                    int nv = CPLX == 0? 6 : 12;
                    for (int i = 1; i <= NSP; i++)
                    {
                        double[] f = new double[nv];
                        // Buffer.BlockCopy counts bytes, hence the sizeof(double) factors; with
                        // nv=6, point 1 copies fields 5..10 and point 2 fields 11..16. Reading
                        // past the end of Data throws ArgumentException.
                        Buffer.BlockCopy(dataVar, ic * sizeof(double), f, 0, nv * (sizeof(double)));
                        // Points are keyed from 1 up to NSP in the returned map.
                        Forces[i] = f;
                        ic = ic + nv;
                    }
                    return Forces;
                }
            }
        }
        //Get element forces for all ILCs
        public static void GetElementForces_ALL(List<ISifData> listOfRVFORCES, ref IDictionary<int, ElementForces> eforce)
        {
            // Reading the element forces for all ILC's
            foreach (var data in listOfRVFORCES)
            {
                // Updates, in place, end-force matrices that already exist in eforce for this
                // result case and element; a card whose case or element has no entry is skipped,
                // so the caller must create the matrices beforehand.
                var dataVar = data.Data;
                int IRES = (int)dataVar[1];
                int IELNO = (int)dataVar[2];
                int iresType = (int)dataVar[3];
                int nst = (int)dataVar[4];
                int a = 5;

                ElementForces caseForces;
                if (eforce.TryGetValue(IRES, out caseForces))
                {
                    IDictionary<int, double[,]> pos_force = caseForces.EndForces;
                    double[,] force;
                    if (pos_force.TryGetValue(IELNO, out force))
                    {
                        // Fills the matrix column by column: three points of six values each from
                        // field 5 onward, so component l of point k goes to force[l, k]; field 17,
                        // for example, becomes force[0, 2].
                        for (int k = 0; k < 3; k++)
                        {
                            for (int l = 0; l < 6; l++)
                            {
                                force[l, k] = dataVar[a + l];
                            }
                            a = a + 6;
                        }
                    }
                }
            }
        }
        //convert forces to matrix to ISifdata
        public static double[] ConvertFORCEStoData(int IRES, int ELNO, int CPLX, int IELTYP, int ISPALT, int NSP, double[,] FORCES)
        {
            // Builds a card Data array: five header fields (total length, result case, element,
            // ISPALT, element type) followed by columns 0, 1 and 2 of FORCES with rowN values
            // each. Field 3 takes ISPALT and field 4 IELTYP, the reverse of the parameter order.
            int rowN = 6;
            if (CPLX == 1)
            {
                rowN = 12;
            }
            // For NSP=3 and real results the length is 5 + 3*6 = 23, and that length is also
            // stored in field 0.
            int length0 = 5 +  NSP * rowN;
            double[] forces = new double[length0];

            forces[0] = length0;
            forces[1] = IRES;
            forces[2] = ELNO;
            forces[3] = ISPALT;
            forces[4] = IELTYP;
            int ibased = 5;
            for (int i = 0; i < rowN; i++)
            {
                forces[ibased + i] = FORCES[i, 0];
            }
            ibased = ibased + rowN;
            for (int i = 0; i < rowN; i++)
            {
                forces[ibased + i] = FORCES[i, 1];
            }
            ibased = ibased + rowN;
            for (int i = 0; i < rowN; i++)
            {
                forces[ibased + i] = FORCES[i, 2];
            }
            return forces;
        }

        public static IDictionary<int, double[,]> GetRBLODCMB(List<ISifData> listRBLODCMB)
        {
            // Keys each combination id (field 1) to a 3 x num matrix built from the triples that
            // follow field 3.
            IDictionary<int, double[,]> RBLODCMB = new Dictionary<int,double[,]>();

            foreach (var data in listRBLODCMB)
            {
                var dataVar = data.Data;
                int nprimlc = (int)dataVar[0];
                int icomb = (int)dataVar[1];
                int icalc = (int)dataVar[2];
                int num = (int)dataVar[3];
                // Column i-1 receives fields 4+3(i-1) to 6+3(i-1); with num=2, column 0 comes from
                // fields 4, 5, 6 and column 1 from fields 7, 8, 9.
                double[,] LC = new double[3, num];
                for(int i = 1; i <= num; i++)
                {
                    int j = 1;
                    while (j <= 3)
                    {
                        LC[j - 1, i - 1] = dataVar[3 + 3 * (i - 1) + j];
                        j++;
                    }
                }
                if (!(RBLODCMB.ContainsKey(icomb)))
                {
                    RBLODCMB.Add(new KeyValuePair<int, double[,]>(icomb, LC));
                }
            }
            return RBLODCMB;
        }


        public static IDictionary<int, double[]> GetRDRESCMB(List<ISifData> listRDRESCMB)
        {
            // Keys each record by field 1 and stores a copy of its first nterm fields (nterm from
            // field 0), header fields included.
            IDictionary<int, double[]> RDRESCMB = new Dictionary<int, double[]>();

            foreach (var data in listRDRESCMB)
            {
                var dataVar = data.Data;
                int nterm = (int)dataVar[0];
                int NCMB = (int)dataVar[1];
                double[] NLCF = new double[nterm];
                for (int k = 0; k < nterm; k++)
                {
                    NLCF[k] = dataVar[k];
                }
                if (!(RDRESCMB.ContainsKey(NCMB)))
                {
                    RDRESCMB.Add(new KeyValuePair<int, double[]>(NCMB, NLCF));
                }
            }
            return RDRESCMB;
        }

        //Get all BEAM110 distributed loads of  the element.
        public static List<double[]> GetLLOADSofElmt(List<ISifData> listBeload1,int ELNO,int ILC)
        {
            // Collects, in card order, full copies of every load card whose field 5 equals ELNO
            // and field 1 equals ILC; the copy length is field 0. The internal-force routines
            // later read these records at fixed offsets 6, 7 and 10..15.
            List<double[]> gbeam = new List<double[]>();
            //Get member end forcess
            foreach (var data in listBeload1)
            {
                var dataVar = data.Data;
                int idim = (int)dataVar[0];
                int iloc = (int)dataVar[1];
                int ilin = (int)dataVar[5];
                if((ELNO == ilin) && (iloc == ILC))
                {
					double[] llvec = new double[idim];
					for (int i = 0; i < idim; i++)
					{
						llvec[i] = dataVar[i];
					}
					gbeam.Add(llvec);
				}
            }
            return (gbeam);
        }

        //Get all nodal loads at the node of the element.
        public static List<double[]> GetNodalLoadatNode(List<ISifData> listBNLOAD, int nodeid,int ILC)
        {
            // Same filter and copy as GetLLOADSofElmt, but the node number is matched against
            // field 5 and the load case against field 1.
            List<double[]> gbeam = new List<double[]>();
            //Get member end forcess
            foreach (var data in listBNLOAD)
            {
                var dataVar = data.Data;
                int idim = (int)dataVar[0];
                int iloc = (int)dataVar[1];
                int inodin = (int)dataVar[5];
                if ((nodeid == inodin) && (iloc == ILC))
                {
                    double[] llvec = new double[idim];
                    for (int i = 0; i < idim; i++)
                    {
                        llvec[i] = dataVar[i];
                    }
                    gbeam.Add(llvec);
                }
            }
            return (gbeam);
        }
        //
        public static IDictionary<int, double[]> GetGUNIVEC(List<ISifData> listOfGUNIVEC)
        {
            // Maps the vector id in field 1 to its components in fields 2..4. The internal-force
            // routines look up an element's orientation vector here by the id stored at index 12
            // of its reference record.
            IDictionary<int, double[]> gunivec = new Dictionary<int, double[]>();

            foreach (var data in listOfGUNIVEC)
            {
                var dataVar = data.Data;
                int iserek = (int)dataVar[0];
                int IGUNIVEC = (int)dataVar[1];
                double[] VEC = new double[3];
                VEC[0] = dataVar[2];
                VEC[1] = dataVar[3];
                VEC[2] = dataVar[4];
                if (!(gunivec.ContainsKey(IGUNIVEC)))
                {
                    gunivec.Add(new KeyValuePair<int, double[]>(IGUNIVEC, VEC));
                }
            }
            return gunivec;
        }
        /// <summary>
        /// Normalizes the first N entries in place and returns the same array, so every holder of
        /// that array sees the change. When the squared length is at most 1e-15 the array comes
        /// back unchanged; a zero vector stays zero.
        /// </summary>
        public static double[] vector_normalized(double[] a, int N)
        {
            double vl = 0;
            for (int l = 0; l < N; l++)
            {
                vl = vl + Math.Pow(a[l], 2);
            }
            if (vl <= 1e-15)
            {
                return a;
            }
            vl = Math.Sqrt(vl);
            for (int l = 0; l < N; l++)
            {
                a[l] = a[l] / vl;
            }
            return a;
        }

        //Cross product of vectors a and b{
        public static double[] cross_product(double[] a, double[] b, int N)
        {
	        // Only the first three entries of a and b are used whatever N is; N sets the length of
	        // the result. For example (1,0,0) x (0,1,0) gives (0,0,1).
	        double[] c =new double[N];
            c[0] = a[1] * b[2] - a[2] * b[1];
            c[1] = a[2] * b[0] - a[0] * b[2];
            c[2] = a[0] * b[1] - a[1] * b[0];
            return c;
        }

        public static double dot_product(double[] a, double[] b,int N)
        {
	        // Sums the products of the first N entries; both arrays must hold at least N values.
	        double c = 0.0;
	        for (int i = 0; i < N; i++)
	        {
                c=c + a[i] * b[i];
	        }
	        return c;
        }


        //Vector a plus vector b
        public static double[] vec_plus(double[] a, double[] b, int N)
        {
	        // Returns a new array of the first N sums; the inputs are not changed.
	        double[] c= new double[N];
	        for (int i = 0; i < N; i++)
	        {
                c[i] =( a[i] + b[i]);
	        }	
	        return c;
        }


        //Vector T times vector v
        public static double[] vecTransform(SparseMatrix T, double[] v, int m, int n)
        {
	        // Plain m-by-n product T·v done through the matrix indexer, so each of the m*n entries
	        // is read whether or not it is stored.
	        double[] rv = new double[m];

	        for (int i = 0; i < m; i++)
	        {
		        rv[i] = 0;
		        for (int j = 0; j < n; j++)
		        {
			        rv[i] += T[i, j] * v[j];
		        }
	        }

	        return rv;
        }

        //Vector T times vector v
        public static double[] vecTransform(double[,] T, double[] v, int m, int n)
        {
	        // The force routines call this with the 3x3 axis matrix whose rows are the local axes,
	        // which turns a global vector into its local components.
	        double[] rv = new double[m];

	        for (int i = 0; i < m; i++)
	        {
		        rv[i] = 0;
		        for (int j = 0; j < n; j++)
		        {
			        rv[i] += T[i,j] * v[j];
		        }
	        }

	        return rv;
        }


        /// <summary>
        /// Projects P onto the line through A and B with b = (P-A)·(B-A) / |B-A|^2 and returns A +
        /// b(B-A), written as bB + (1-b)A. b is not clamped, so a point beyond either end projects
        /// outside the segment.
        /// </summary>
        public static double[] PointProjonLine(double[] P, double[] A, double[] B)
        {
	        double a = 0;
	        double b = 0;
	        double[] La =new double[3];
	        double[] PA =new double[3];
	        double[] Rst;

	        for (int i = 0; i < 3; i++)
	        {
		        La[i] = B[i] - A[i];
		        PA[i] = P[i] - A[i];
		        a = a + La[i] * La[i];
		        b = b + PA[i] * La[i];
	        }
	        // A zero-length segment gives b = 0 and the result is A.
	        if (a <= 0)
	        {
		        b = 0;
	        }
	        else
	        {
		        b = b / a;
	        }

            Rst = new double[3];
	        for (int i = 0; i < 3; i++)
	        {
		        // Example: A=(0,0,0), B=(2,0,0), P=(1,5,0) gives b = 2/4 = 0.5 and the result
		        // (1,0,0).
		        Rst[i] = b * B[i] + (1.0 - b) * A[i];
	        }
	        return Rst;
        }


        //Find vector of element connecting two points.
        public static double[] vector_Elements(double[] xyz1, double[] xyz2,double[] ecc) 
        {	
	        // Vector from end 1 to end 2 after shifting each node by its offset: ecc[0..2] apply
	        // to the first node and ecc[3..5] to the second, the layout GetElmtEcc produces for
	        // two nodes.
	        double[] p=new double[3];
	        double[] q=new double[3];
	        double[] L=new double[3];

	        p[0] = xyz1[0] + ecc[0];
	        p[1] = xyz1[1] + ecc[1];
	        p[2] = xyz1[2] + ecc[2];
	
	        q[0] = xyz2[0] + ecc[3];
	        q[1] = xyz2[1] + ecc[4];
	        q[2] = xyz2[2] + ecc[5];

            L[0] = q[0] - p[0];
            L[1] = q[1] - p[1];
            L[2] = q[2] - p[2];

	        return L;
        }

        public static double[,] matrixTranspose(double[,] A, int m, int n)
        {
            // C is m x n with C[i,j] = A[j,i], so A must be at least n x m.
            double[,] C = new double[m, n];
            for (int i = 0; i < m; i++)
            {
                for (int j = 0; j < n; j++)
                {
                    C[i, j] = A[j, i];
                }
            }
            return (C);
        }

        public static double[,] matrixMultiply(double[,] A, double[,] B, int m, int k, int n)
        {
            // Multiplies an m x k matrix by a k x n one with a triple loop, giving an m x n
            // result.
            double[,] C = new double[m, n];
            for (int i = 0; i < m; i++)
            {
                for (int j = 0; j < n; j++)
                {
                    double s = 0;
                    for (int l = 0; l < k; l++)
                    {
                        s = s + A[i, l] * B[l, j];
                    }
                    C[i, j] = s;
                }
            }
            return (C);
        }

        public static double[,] ComputeCoordSystem3Pts(double[] PtOne, double[] PtTwo, double[] PtTre)
        {
            // Columns of the result are local x (unit vector from PtOne to PtTwo), local y, and
            // local z (unit normal to the plane of the three points).
            double[,] CoordSys = new double[3, 3];
            double[] vecIJ=new double[3];
            double[] vecIK = new double[3];

            // Compute the IJ and IK vectors
            for (int i = 0; i < 3; i++)
            {
                vecIJ[i] = PtTwo[i] - PtOne[i];
                vecIK[i] = PtTre[i] - PtOne[i];
            }
            vecIJ = vector_normalized(vecIJ, 3);
            vecIK = vector_normalized(vecIK, 3);


            // The x vector will be normalized of IJ, this will also be our Global X because the local X
            // will be parellel to member from Point I to Point J
            // The y vector will be normalized of crossproduct of IJ and IK which means they will lie on the XY plane
            double[] cp_XY = cross_product(vecIJ, vecIK, 3);
            // If the three points are collinear the cross product is (near) zero,
            // vector_normalized leaves it as is, and the y and z columns come out zero.
            cp_XY = vector_normalized(cp_XY, 3);
        
            // Now to calculate the Y vector it would be the normalized crossproduct of XY(which is local Z) and X(local X)
            // that way it will lie on the XY plane and is perpendicular to the local Z and local X
            double[] y_Vector = cross_product(cp_XY, vecIJ, 3);
            y_Vector = vector_normalized(y_Vector, 3);
        
            // Add them to the coordSys matrix.. both x and y vector is X for magnitude and Y for direction cosines
            // note that the x vector will be the DC values and the y vector will be the other DC values..
            // not the magnitude and DC's
            for (int i = 0; i < 3; i++)
            {
                // The axes are stored as columns, so multiplying this matrix by local components
                // gives global ones.
                CoordSys[i, 0]= vecIJ[i];
                CoordSys[i, 1]= y_Vector[i];
                CoordSys[i, 2]= cp_XY[i];
            }

            return (CoordSys);
        }


        public static double[] FindMax(double[] values,int start,int end)
        {
            // Returns {value, index} of the entry with the largest absolute value among indices
            // start..end inclusive; the sign of the value is kept and the index is returned as a
            // double.
            double max = 0;
            int index = 0;
            int n = values.Length;
            for (int i = 0; i < n; i++)
            {
                if ((i < start) || (i > end))
                {
                    continue;
                }
                // Strict comparison keeps the earlier index on ties; when every entry in range is
                // zero the result is {0, 0}, even if index 0 lies outside the range.
                if (Math.Abs(values[i]) > Math.Abs(max))
                {
                    max = values[i];
                    index = i;
                }
            }
            var res1= new double[] { max, index };
            return (res1);
        }
        //find the indices of Forces mathcing the predetermined values. Loop all ILCs
        public static List<int> FindExtremeRes(double[,] values, double[] characF,double tol)
        {
            // Collects row indices whose value lies within relative tolerance tol of characF[j],
            // for each of the first four columns; row 0 is never tested. A row that matches in
            // several columns is added once per column.
            int nrows = values.GetLength(0);
            int ncols = values.GetLength(1);
            List<int> reslist = new List<int>();
            for (int j=0; j<4; j++)
            {
                for (int i = 1; i < nrows; i++)
                {
                    // Values and targets whose magnitude is at most tol are ignored, which also
                    // keeps the division below from using a zero target.
                    if( (Math.Abs(values[i,j]) > tol) && (Math.Abs(characF[j])>tol) )
                    {
                        // Relative error check: with tol = 0.01 and characF = 100, a value of 99.5
                        // gives 0.005 and is accepted.
                        if (Math.Abs(values[i, j] - characF[j] ) / Math.Abs(characF[j]) < tol)
                            reslist.Add(i);
                    }
                }
            }
            return reslist;
        }
        public static void Merge_ResList_new2old(List<int> oldList, List<int> newList)
        {
            // Appends ids from newList that are not yet in oldList, keeping newList order; oldList
            // is changed in place, and repeats within newList are added only once.
            foreach (int id in newList)
            {
                if (!(oldList.Contains(id)))
                    oldList.Add(id);
            }
        }
        public static KeyValuePair<int, double> GetIndexofMaxValue(IDictionary<int, double> res)
        {
            // Returns the key and signed value of the entry with the largest magnitude; ties keep
            // the entry met first in enumeration order, and an empty or all-zero map gives (0, 0).
            int ILC = 0;
            double maxF = 0;
            foreach (KeyValuePair<int, double> kvp in res)
            {
                int key = kvp.Key;
                double value = kvp.Value;
                if (Math.Abs(value) > Math.Abs(maxF))
                {
                    maxF = value;
                    ILC = key;
                }
            }
            return (new KeyValuePair<int, double>(ILC, maxF));
        }
        

        public static void ProcessSimulation(string Folderpath, string filename, int fileIndex,
                                             List<string> MemberSelected, int start,
                                             StreamWriter logFile, ref Dictionary<int, Dictionary<int, double[,]>> maximum_forces,
                                             ref Dictionary<int, Dictionary<int, double[,]>> values_forces,
                                             ref Dictionary<int, double[,]> values_BSLD,
                                             ref Dictionary<int, double[,]> maximum_BSLD,
                                             ref Dictionary<int, FEModel> femodels)
        {
            // A new StaticAnalysis is created on each call; the result dictionaries are passed by
            // ref so GetSimulationResults can fill them or replace them.
            StaticAnalysis cumulativeSIN = new StaticAnalysis();
            cumulativeSIN.GetSimulationResults(Folderpath, filename, fileIndex,MemberSelected, start, logFile, 
                                               ref maximum_forces, ref values_forces, ref values_BSLD,
                                               ref maximum_BSLD,ref femodels);

        }

        // Extract the RDRESREF structure from the model
        public static IDictionary<int,int[]> GetRDRESREF(List<ISifData> listOfRDRESREF)
        {
            // Maps each result case (field 1) to {field 4, field 5, field 2, field 3}, that is
            // typca, iscom, iEIGR and lcNumber in that order.
            IDictionary<int, int[]> BCase = new Dictionary<int, int[]>();


            foreach (var data in listOfRDRESREF)
            {
                var dataVar = data.Data;
                int ires = (int)dataVar[1];
                int iEIGR = (int)dataVar[2];
                int lcNumber = (int)dataVar[3];
                int typca = (int)dataVar[4];
                int iscom = (int)dataVar[5];
                int numScalars = (int)dataVar[6];
                int[] info = { typca, iscom, iEIGR, lcNumber };
                // Make sure not to add ILC's twice
                if (!(BCase.ContainsKey(ires)))
                {
                    BCase.Add(new KeyValuePair<int, int[]>(ires, info));
                }
            }

            return BCase;
        }
        // Extract the RDRESREF structure from the model
        public static IDictionary<int, double[]> GetRDRESREF2(List<ISifData> listOfRDRESREF)
        {
            // Keeps the whole record, length from field 0, keyed by result case; GetLCombNameIres
            // reads field 4 of these records through this map.
            IDictionary<int, double[]> BCase = new Dictionary<int, double[]>();

            foreach (var data in listOfRDRESREF)
            {
                var dataVar = data.Data;
                int ires = (int)dataVar[1];
                int idim = (int)dataVar[0];
                double[] modeV = new double[idim];
                for (int i = 0; i < idim; i++)
                {
                    modeV[i] = dataVar[i];
                }
                // Make sure not to add ILC's twice
                if (!BCase.ContainsKey(ires))
                {
                    BCase.Add(new KeyValuePair<int, double[]>(ires, modeV));
                }
            }

            return BCase;
        }

        public static IDictionary<int, double[]> GetBSELL(List<ISifData> listOfBSELL)
        {
            // Keys each record by field 1 and stores a copy of its first field-0 values, header
            // fields included.
            IDictionary<int, double[]> BSELL = new Dictionary<int, double[]>();

            foreach (var data in listOfBSELL)
            {
                var dataVar = data.Data;
                int idim = (int)dataVar[0];
                int key = (int)dataVar[1];
                double[] value = new double[idim];
                for (int i = 0; i < idim; i++)
                {
                    value[i] = dataVar[i];
                }
                // Make sure not to add ILC's twice
                if (!BSELL.ContainsKey(key))
                {
                    BSELL.Add(new KeyValuePair<int, double[]>(key, value));
                }
            }

            return BSELL;
        }

        public static double[,] GetModeShape(List<ISifData> listGNODE, List<ISifData> listRDRESREF, List<ISifData> listRVNODDIS,
            List<ISifData> listRDNODRES)
        {
            // Rows are indexed by node number, so nodes must be numbered 1..nNODES for the writes
            // below to fit in the matrix.
            int nNODES = listGNODE.Count;

            int numModes = 0;
            var flags = new Dictionary<int, bool>();
            var modeMap = new Dictionary<int, int>();
            // Result cases with field 4 equal to 1 and field 5 equal to 0 are counted as modes and
            // numbered 1, 2, ... in card order.
            foreach (var data in listRDRESREF)
            {
                var dataVar = data.Data;
                int key = (int)dataVar[1];
                int iEIGR = (int)dataVar[2];
                int id = (int)dataVar[3];
                int typca = (int)dataVar[4];
                int iscom = (int)dataVar[5];

                bool isFound = false;
                if (typca == 1 && iscom == 0)
                {
                    isFound = true;
                    numModes++;

                }
                // Dictionary.Add throws ArgumentException when a result case appears twice in the
                // list.
                flags.Add(key, isFound);
                // A non-mode case stores the running count as well, but its false flag keeps that
                // value from ever being used.
                modeMap.Add(key, numModes);
            }
            // build a node map
            var nodeMap = new Dictionary<int, int>();
            foreach (var data in listRDNODRES)
            {
                var dataVar = data.Data;

                int kind = (int)dataVar[1];
                int ncomp = (int)dataVar[2];
                // Maps each record kind (field 1) to its component count (field 2); a repeated
                // kind throws ArgumentException.
                nodeMap.Add(kind, ncomp);
            }
            // The matrix holds six rows per node and one column per mode found above.
            double[,] modeshape = new double[nNODES * 6, numModes];
            foreach (var data in listRVNODDIS)
            {
                var dataVar = data.Data;
                int ires = (int)dataVar[1];
                int node = (int)dataVar[2];
                int kind = (int)dataVar[3];

                // The indexers throw KeyNotFoundException when a displacement card refers to a
                // result case or kind missing from the maps; only kinds with six components are
                // copied.
                if (flags[ires] && nodeMap[kind] == 6)
                {
                    // Node 3, for example, fills rows 12..17 of column k-1 with fields 5..10 of
                    // the card.
                    int i = (node - 1) * 6;
                    int k = modeMap[ires];
                    double[] disp = new double[]
                    {
                    dataVar[5], dataVar[6], dataVar[7], dataVar[8], dataVar[9], dataVar[10]
                    };
                    for (int j = 0; j < 6; j++)
                    {
                        modeshape[i + j, k - 1] = disp[j];
                    }
                }
            }
            return modeshape;
        }

        public static double[,] GetMLF(List<ISifData> listRDMLFACT, List<ISifData> listRDNODES)
        {
            int count = listRDMLFACT.Count;
            // One row per RDMLFACT card and six columns; each card's values are routed to columns
            // by flags.
            double[,] MLMatrix = new double[count, 6];
            int line = 0;
            foreach (var data in listRDMLFACT)
            {
                var dataVar = data.Data;
                int idim = (int)dataVar[0];
                int iset = (int)dataVar[1];
                int itype = (int)dataVar[2];
                // Falls back to six zero flags when no RDNODES card has this type, which leaves
                // the row all zeros.
                int[] MFlags = GetRDNODES(listRDNODES, itype);
                int nread = idim - 3;
                // Values start after the three header fields; the flag array must have at least
                // idim-3 entries or this loop throws.
                for (int i = 0; i < nread; i++)
                {
                    // Flag 1 sends a value to column 0 and so on up to flag 6 and column 5; any
                    // other flag drops the value, and when two values share a flag the later one
                    // wins.
                    if (MFlags[i] == 1)
                    {
                        MLMatrix[line, 0] = dataVar[i + 3];
                    }
                    else if (MFlags[i] == 2)
                    {
                        MLMatrix[line, 1] = dataVar[i + 3];
                    }
                    else if (MFlags[i] == 3)
                    {
                        MLMatrix[line, 2] = dataVar[i + 3];
                    }
                    else if (MFlags[i] == 4)
                    {
                        MLMatrix[line, 3] = dataVar[i + 3];
                    }
                    else if (MFlags[i] == 5)
                    {
                        MLMatrix[line, 4] = dataVar[i + 3];
                    }
                    else if (MFlags[i] == 6)
                    {
                        MLMatrix[line, 5] = dataVar[i + 3];
                    }
                }
                line++;
            }
            return MLMatrix;
        }

        public static IDictionary<int,double> GetEigenFreq(List<ISifData> listOfRDRESREF)
        {
            IDictionary<int, double> ResFreqs = new Dictionary<int, double>();


            // numLC is a 0-based running count of cases with field 4 equal to 1, so key 0 is the
            // first such case in card order, not its result number.
            int numLC = 0;
            foreach (var data in listOfRDRESREF)
            {
                var dataVar = data.Data;
                int ires = (int)dataVar[1];
                int iEIGR = (int)dataVar[2];
                int lcNumber = (int)dataVar[3];
                int typca = (int)dataVar[4];
                int iscom = (int)dataVar[5];
                int numScalars = (int)dataVar[6];
                // extra scalar data var[7], [8]
                if (typca == 1) // igseres.EQ.1)THEN
                {
                    // Triple k occupies fields 3k+4 to 3k+6, so k=1 reads fields 7, 8 and 9; only
                    // scalars whose first entry is 1 are kept, and only the first one per case.
                    for (int k = 1; k <= numScalars; k += 1)
                    {
                        // Each scalar entry is read as a (type, index, value) triple starting just
                        // after field 6.
                        int sindex = (int)dataVar[3 * k + 4];
                        int nindex = (int)dataVar[3 * k + 5];
                        double val = dataVar[3 * k + 6];
                        if (sindex == 1)
                        {
                            if (!(ResFreqs.ContainsKey(numLC)))
                            {
                                ResFreqs.Add((new KeyValuePair<int, double>(numLC, val)));
                            }
                        }

                    }
                    // Counted for every case with field 4 equal to 1, even when no frequency was
                    // found, so the keys stay aligned with GetModeIres.
                    numLC++;
                }
            }

            return (ResFreqs);
        }

        public static IDictionary<int, int> GetModeIres(List<ISifData> listOfRDRESREF)
        {
            // Maps the same 0-based mode counter as GetEigenFreq to the result case number, so the
            // two maps can be joined by key.
            IDictionary<int, int> ModeIREs = new Dictionary<int, int>();


            int numLC = 0;
            foreach (var data in listOfRDRESREF)
            {
                var dataVar = data.Data;
                int ires = (int)dataVar[1];
                int typca = (int)dataVar[4];
                int iscom = (int)dataVar[5];
                int numScalars = (int)dataVar[6];
                // extra scalar data var[7], [8]
                if (typca == 1) 
                {
                    // numLC moves on after every insert, so this check always passes.
                    if (!(ModeIREs.ContainsKey(numLC)))
                    {
                        ModeIREs.Add((new KeyValuePair<int, int>(numLC, ires)));
                    }
                    numLC++;
                }
            }
            return (ModeIREs);
        }

        public static IDictionary<int, int> GetLCNumberIres(List<ISifData> listOfRDRESREF)
        {
            // Maps each load case number (field 3) to its result case, for cases with field 4
            // equal to 0; the first result case per load case wins.
            IDictionary<int, int> LCNumberToIRES = new Dictionary<int, int>();


            foreach (var data in listOfRDRESREF)
            {
                var dataVar = data.Data;
                int ires = (int)dataVar[1];
                int typca = (int)dataVar[4];
                int lcNumber = (int)dataVar[3];
                if (typca == 0) 
                {
                    if (!(LCNumberToIRES.ContainsKey(lcNumber)))
                    {
                        LCNumberToIRES.Add((new KeyValuePair<int, int>(lcNumber, ires)));
                    }
                }
            }

            return (LCNumberToIRES);
        }
        public static IDictionary<int, double> GetDynamicIresTime(List<ISifData> listOfRDRESREF)
        {
            IDictionary<int, int> LCNumberToIRES = new Dictionary<int, int>();


            // For cases with field 4 equal to 3, maps result case to the value of its first scalar
            // triple whose first entry is 2, using the same triple layout as GetEigenFreq.
            IDictionary<int,double> DynamicIRESTime = new Dictionary<int, double>();
            foreach (var data in listOfRDRESREF)
            {
                var dataVar = data.Data;
                int ires = (int)dataVar[1];
                int typca = (int)dataVar[4];
                int iscom = (int)dataVar[5];
                int numScalars = (int)dataVar[6];
                int lcNumber = (int)dataVar[3];
                // extra scalar data var[7], [8]
                if (typca == 3) 
                {
                    if (!(LCNumberToIRES.ContainsKey(ires)))
                    {
                        LCNumberToIRES.Add((new KeyValuePair<int, int>(ires, lcNumber)));
                    }
                    for (int k = 1; k <= numScalars; k += 1)
                    {
                        int sindex = (int)dataVar[3 * k + 4];
                        int nindex = (int)dataVar[3 * k + 5];
                        double val = dataVar[3 * k + 6];
                        if (sindex == 2)
                        {
                            if (!(DynamicIRESTime.ContainsKey(ires)))
                            {
                                DynamicIRESTime.Add((new KeyValuePair<int, double>(ires , val)));
                            }
                        }

                    }
                }
            }
            return DynamicIRESTime;
        }
        //TDRESREF
        public static IDictionary<string,int> GetLCNAMEIres(List<ISifData> listTDRESREF)
        {
            // Names are trimmed but keep their letter case, and the first result case seen for a
            // name wins.
            IDictionary<string, int> LCNameToIRES = new Dictionary<string, int>();

            foreach (var data in listTDRESREF)
            {
                var dataVar = data.Data;
                int ires = (int)dataVar[1];
                string name = data.TextList[0];
                // trim name
                string tnam = name.Trim();
                if (!(LCNameToIRES.ContainsKey(tnam)))
                {
                    LCNameToIRES.Add((new KeyValuePair<string, int>(tnam, ires)));
                }
            }
            return LCNameToIRES;
        }

        //TDLOAD
        public static IDictionary<string, int> GetLCNAMETDLOAD(List<ISifData> listTDLOAD)
        {
            // Maps each trimmed load case name to field 1 of its card; the first card for a name
            // wins.
            IDictionary<string, int> LCNameToNumber = new Dictionary<string, int>();

            foreach (var data in listTDLOAD)
            {
                var dataVar = data.Data;
                int lcNumber = (int)dataVar[1];
                string name = data.TextList[0];
                // trim name
                string tnam = name.Trim();
                if (!(LCNameToNumber.ContainsKey(tnam)))
                {
                    LCNameToNumber.Add((new KeyValuePair<string, int>(tnam, lcNumber)));
                }
            }
            return LCNameToNumber;
        }

        /// <summary>
        /// Keeps names whose result case has field 4 of its full record (from GetRDRESREF2) at 100
        /// or more; a result case missing from RDRESREF is skipped.
        /// </summary>
        public static IDictionary<string, int> GetLCombNameIres(IDictionary<string, int> LCNAMEIres,IDictionary<int,double[]>RDRESREF)
        {
            IDictionary<string, int> LCombIRESNAME = new Dictionary<string, int>();

            foreach (KeyValuePair<string,int> kvp in LCNAMEIres)
            {
                string name = kvp.Key;
                int irlc = kvp.Value;
                double[] dataV;
                if(RDRESREF.TryGetValue(irlc,out dataV))
                {
                    int icmb = (int)dataV[4];
                    if (icmb >= 100 )
                    {
                        string key = name.Trim();
                        if (!LCombIRESNAME.ContainsKey(key))
                        {
                            LCombIRESNAME.Add(new KeyValuePair<string, int>(key, irlc));
                        }
                    }
                }
            }
            return LCombIRESNAME;
        }

        public static IDictionary<string,int> GetSETName(List<ISifData> listTDSETNAM)
        {
            // Maps each trimmed set name to field 1 of its card; the first card for a name wins
            // and a card without text throws.
            IDictionary<string, int> SETNameID = new Dictionary<string, int>();

            foreach (var data in listTDSETNAM)
            {
                var dataVar = data.Data;
                int iset = (int)dataVar[1];
                string name = data.TextList[0];
                // trim name
                string tnam = name.Trim();
                if (!(SETNameID.ContainsKey(tnam)))
                {
                    SETNameID.Add((new KeyValuePair<string , int>(tnam, iset)));
                }
            }
            return (SETNameID);
        }

        public static IDictionary<int,double[]> GetSIFdata(List<ISifData> listofSIF)
        {
            // Generic reader for cards laid out as length, id, values: keys by field 1 a copy of
            // the first field-0 entries, header included.
            IDictionary<int, double[]> MatDict = new Dictionary<int, double[]>();

            foreach (var data in listofSIF)
            {
                var dataVar = data.Data;
                int mID = (int)dataVar[1];
                int dataDim = (int)dataVar[0];
                double[] dataV = new double[dataDim]; 
                for(int i=0;i<dataDim;i++)
                {
                    dataV[i]= dataVar[i];
                }
                if (!(MatDict.ContainsKey(mID)))
                {
                    MatDict.Add((new KeyValuePair<int, double[]>(mID, dataV)));
                }
            }

            return MatDict;
        }
        public static IDictionary<string, int> GetSIFText(List<ISifData> listofSIF)
        {
            // Maps the first text entry of each card, trimmed, to field 1; a card with an empty
            // TextList throws.
            IDictionary<string,int> MatDict = new Dictionary<string,int>();

            foreach (var data in listofSIF)
            {
                var dataVar = data.Data;
                int mID = (int)dataVar[1];
                string name = data.TextList[0];
                string tnam = name.Trim();
                if (!(MatDict.ContainsKey(tnam)))
                {
                    MatDict.Add(new KeyValuePair<string, int>(tnam, mID));
                }
            }

            return MatDict;
        }

        public static IDictionary<int, double[]> GetLoadCombinations(List<ISifData> listRblodcmb)
        {
            // Copies 3+3*num fields starting at field 1, so the stored array begins with the
            // combination id, then fields 2 and 3, then the num triples; with num=2 it copies
            // fields 1..9.
            IDictionary<int, double[]> RDRESCombination = new Dictionary<int, double[]>();

            foreach (var data in listRblodcmb)
            {
                var dataVar = data.Data;
                int dataDim = (int)dataVar[0];
                int icomb = (int)dataVar[1];
                int icalc = (int)dataVar[2];
                int num = (int)dataVar[3];
                double[] v = new double[3+3*num];
                for(int i=0;i< 3 + 3 * num;i++)
                {
                    v[i] = dataVar[1 + i];
                }
                if(!(RDRESCombination.ContainsKey(icomb)))
                {
                    RDRESCombination.Add(new KeyValuePair<int,double[]>(icomb,v));
                }
            }
            return RDRESCombination;
        }

        /// <summary>
        /// Returns the distance between the two end nodes of element mELNO after each is shifted by
        /// its offset; for nodes (0,0,0) and (3,4,0) with no offsets the result is 5.
        /// </summary>
        public static double GetElmtLength(int mELNO, IDictionary<int, int[]> GELMT, 
            IDictionary<int, int[]> ElmtRef, IDictionary<int, double[]> NODEXYZ, IDictionary<int, double[]> ECCBook)
        {
            int[] elmt;
            // A missing element, node or reference record leaves the out value null and the next
            // index throws NullReferenceException.
            GELMT.TryGetValue(mELNO, out elmt);
            // In the element map from GetELement, index 2 holds the node count and indices 3 and 4
            // the first two nodes, so the value passed as itype to GetElmtEcc is the node count.
            int itype = elmt[2];
            int nog1 = elmt[3];
            int nog2 = elmt[4];
            double[] ec_i = Tools.GetElmtEcc(mELNO, itype, ECCBook, ElmtRef);
            double[] A = new double[3];
            double[] B = new double[3];
            double[] ploc;
            NODEXYZ.TryGetValue(nog1,out ploc);
            double[] qloc;
            NODEXYZ.TryGetValue(nog2, out qloc);
            A[0] = ploc[0] + ec_i[0];
            A[1] = ploc[1] + ec_i[1];
            A[2] = ploc[2] + ec_i[2];

            B[0] = qloc[0] + ec_i[3];
            B[1] = qloc[1] + ec_i[4];
            B[2] = qloc[2] + ec_i[5];
            double el = Math.Pow(A[0] - B[0], 2) + Math.Pow(A[1] - B[1], 2) + Math.Pow(A[2] - B[2], 2);
            el = Math.Sqrt(el);
            return el;
        }

        public static void GetElementSECTType(int mELNO, IDictionary<int, int[]> ElmtRef,
            IDictionary<int,string> SECTType, out string secttyp)
        {
            int[] elref;
            ElmtRef.TryGetValue(mELNO, out elref);
            // Index 9 of the reference record is used as the section id and looked up in the map
            // filled by CheckSectionType; an unknown id leaves secttyp null.
            int iscty = elref[9];
            SECTType.TryGetValue(iscty, out secttyp);
        }

        public static void GetElementSECTGeom(int mELNO, IDictionary<int, int[]> ElmtRef,
            IDictionary<int,double[]> SECTSize, out double[] sectGeom)
        {
            int[] elref;
            ElmtRef.TryGetValue(mELNO, out elref);
            // Same lookup as GetElementSECTType, returning the full section record instead of its
            // card name; an unknown id leaves sectGeom null.
            int iscty = elref[9];
            SECTSize.TryGetValue(iscty, out sectGeom);
        }

        public static List<int> GetElementListofConceptBeam(int ISCON,IDictionary<int,double[]> SCONCEPT, 
            IDictionary<int,int[]> SCONMESH)
        {
            // Returns the element numbers of every type-2 mesh listed by concept ISCON when field
            // 4 of the concept is 0; otherwise the list is empty. A missing concept leaves the
            // array null and the next line throws.
            double[] concept;
            SCONCEPT.TryGetValue(ISCON, out concept);
            int numcomp = (int)concept[0];
            int iscon_N= (int)concept[1];
            int nsubcon = (int)concept[2];
            int numMeshes = (int)concept[3];
            int ielmlip = (int)concept[4];
            List<int> meshElement= new List<int>();
            //Get the first Iscon mesh
            if (ielmlip == 0)
            {
                int numsubcons = (int)concept[5];
                int msub = (int)concept[6];
                for (int i = 1; i <= numsubcons; i++)
                {
                    // Mesh ids are fields 7 to 6+numsubcons of the concept record; each is looked
                    // up in the map from GetSCONMESH, whose arrays are {type, element count,
                    // elements...}.
                    int mesh = (int)concept[6 + i];
                    int[] meshdata;
                    SCONMESH.TryGetValue(mesh,out meshdata);
                    int itype = meshdata[0];

                    if (itype == 2) // beam
                    {
                        int nelm = meshdata[1];
                        // Elements are added in mesh order, so the returned list follows the order
                        // of the mesh records.
                        for (int j = 1; j <= nelm; j++)
                        {
                            int elmt = meshdata[1 + j];
                            meshElement.Add(elmt);
                        }
                    }
                }
            }

            return meshElement;

        }

        public static void GetEndsofConceptBeam(int ISCON,IDictionary<int, double[]> SCONCEPT,
            IDictionary<int, int[]> SCONMESH,IDictionary<int, int[]> GELMT, out int[] JointID, out bool flip)
        {
            // Both ends start at -1, which is what comes back when the concept has no beam
            // elements.
            JointID = new int[2];
            flip = false;
            JointID[0] = -1;
            JointID[1] = -1;
            int n1=0;
            int n2=0;
            List<int> Joints = new List<int>();
            List<int> ElementList = GetElementListofConceptBeam(ISCON, SCONCEPT, SCONMESH);
            for (int e=0;e<ElementList.Count;e++)
            {
                int elmt = ElementList[e];
                int[] elmtd;
                GELMT.TryGetValue(elmt, out elmtd);
                int itype = elmtd[2];
                // The nodes of the first element are kept in n1 and n2 for the direction test
                // after the loop.
                if(e==0)
                {
                    n1 = elmtd[3];
                    n2 = elmtd[4];
                }
                //If only one element then the end points are defined in its definition
                if (ElementList.Count == 1) 
                {
                    JointID[0] = n1;
                    JointID[1] = n2;
                    return;
                }
                // Now count the end joints other than those in between the end points
                    for (int i = 0; i < 2; i++)
                    {
                        int nod = elmtd[i + 3];
                        if (!Joints.Contains(nod))
                        {
                            Joints.Add(nod);
                        }
                        else
                        {
                            int nodx = Joints.IndexOf(nod);
                            Joints[nodx] = -nod;// change the sign of the second hit
                        }
                    }
            }
            // Now the joints must be two and
            int j = 0;
            // The elements must form one open chain for exactly two positive nodes to remain and
            // fit into JointID.
            for(int n=0;n<Joints.Count;n++)
            {
                if(Joints[n] > 0)
                {
                    JointID[j]= Joints[n];
                    j++;
                }
            }
            // Re-arrange end forces by the global dirction  1 -======> 2
            if ((JointID[0] != n1) && (JointID[0] == n2))
            {
                JointID[0] = JointID[1];
                JointID[1] = n2;
                flip = true;
            }
            return;
        }

        public static double[] GetBeamPositionalForces(int ISCON,double rpos, int IRES, IDictionary<int, double[]> SCONCEPT,
                                                IDictionary<int, int[]> SCONMESH,IDictionary<int, int[]> GELMT,
                                                IDictionary<int, double[]> NODEXYZ,IDictionary<int, double[]> ECCBook,
                                                IDictionary<int, int[]> ElmtRef, IDictionary<int, double[]> ElmtGUNIV,
                                                IDictionary<int,double[,]> ElmtForces, IDictionary<int, List<double[]>> BELineLoads,
                                                StreamWriter logFile)
        {
            // Locates relative position rpos (0..1) along a concept beam made of several elements,
            // then hands the element containing it and the relative position within that element
            // to GetElementInternalForces; six zeros come back when no element is found.
            double[] forces = new double[6];
            List<int> ElementList = GetElementListofConceptBeam(ISCON, SCONCEPT, SCONMESH);
            double tLength = 0;
            List<double> ELength = new List<double>();
            //Create the mapping from concept to its beam elements.
            foreach(int elmt in ElementList)
            {
                int[] elmtd;
                GELMT.TryGetValue(elmt, out elmtd);
                int itype = elmtd[2];
                int nog1 = elmtd[3];
                int nog2 = elmtd[4];
                double[] ec_i = Tools.GetElmtEcc(elmt, itype,  ECCBook, ElmtRef);
                double[] A = new double[3];
                double[] B = new double[3];
                double[] ploc;
                NODEXYZ.TryGetValue(nog1, out ploc);
                double[] qloc;
                NODEXYZ.TryGetValue(nog2, out qloc);
                // Lengths use the offset-shifted end points, matching GetElmtLength, so rpos is
                // measured along the shifted axis.
                A[0] = ploc[0] + ec_i[0];
                A[1] = ploc[1] + ec_i[1];
                A[2] = ploc[2] + ec_i[2];

                B[0] = qloc[0] + ec_i[3];
                B[1] = qloc[1] + ec_i[4];
                B[2] = qloc[2] + ec_i[5];
                double el = Math.Pow(A[0] - B[0], 2) + Math.Pow(A[1] - B[1], 2) + Math.Pow(A[2] - B[2], 2);
                el = Math.Sqrt(el);
                tLength = tLength + el;
                ELength.Add(el);
            }
            logFile.WriteLine("\n   Member Length = " + tLength.ToString()+
                "   rpos=" +rpos.ToString());
               
            int[] ends=new int[2];
            //Determine the direction of the member local-z
            bool flip;
            GetEndsofConceptBeam(ISCON, SCONCEPT, SCONMESH, GELMT, out ends, out flip);
            logFile.WriteLine("   ISCON= " + ISCON.ToString() + "   End1= " + ends[0] + "   End2= "+ends[1]+
                              "  flip="+flip.ToString());
            //
            // Now we need to determine at which element vicinity the postion is
            //
            // Forces at which position are required. find the element.
            double s0 = 0;
            double s1 = 0;
            // The far end (rpos = 1) falls in the last element.
            int elpos = -1;
            double erpos = 0;
            int nels = ElementList.Count;

            if (!flip)
            {
                // Walks the elements in list order, or reversed when flip is set, accumulating
                // lengths s0..s1. With lengths 2 and 3 and rpos=0.5, the target 2.5 falls in the
                // second element at erpos = (2.5-2)/3, about 0.167.
                for (int e = 0; e < nels; e++)
                {
                    double el = ELength[e];
                    s0 = s1;
                    s1 = s0 + el;
                    if ((rpos * tLength >= s0) && ((rpos * tLength < s1) || (e == nels - 1)))
                    {
                        elpos = ElementList[e];
                        double diff = rpos * tLength - s0;
                        erpos = diff / el;
                        logFile.WriteLine("   Find position at element " + elpos.ToString() +
                            " erpos="+erpos.ToString());
                        break;
                    }
                }
            }
            else
            {
                for (int e = 0; e < nels; e++)
                {
                    double el = ELength[nels-e-1];
                    s0 = s1;
                    s1 = s0 + el;
                    if ((rpos * tLength >= s0) && ((rpos * tLength < s1) || (e == nels - 1)))
                    {
                        elpos = ElementList[nels - e - 1];
                        double diff = rpos * tLength - s0;
                        erpos = diff / el;
                        logFile.WriteLine("   Find position at element " + elpos.ToString() +
                            " erpos=" + erpos.ToString());
                        break;
                    }
                }
            }
            // An empty element list or a negative rpos leaves elpos at -1 and the zero array is
            // returned.
            if (elpos < 0)
            {
                return forces;
            }
            forces = Tools.GetElementInternalForces(elpos, erpos, IRES, GELMT, ElmtRef, NODEXYZ, ECCBook, ElmtGUNIV,
                                                    ElmtForces, BELineLoads, logFile);
            return forces;
        }

        //Use the procedure to calculate forces at a given position along the element.
        public static double[] GetElementInternalForces(int IELNO, double rpos, int IRES, IDictionary<int, int[]> GELMT,
                                                IDictionary<int, int[]> ElmtRef, IDictionary<int, double[]> NODEXYZ,
                                                IDictionary<int, double[]> ECCBook, IDictionary<int, double[]> ElmtGUNIV,
                                                IDictionary<int,double[,]> ElmtForces, IDictionary<int, List<double[]>> BELineLoads,
                                                StreamWriter logFile)
        {
            // Computes six section forces at relative position rpos of element IELNO: starts from
            // the first-end forces, carries the moments along the axis, then adds the effect of
            // each linearly varying line load that starts before the point. All lookup maps must
            // hold the element, and BELineLoads must hold a list for it, possibly empty.
            int[] elref;
            ElmtRef.TryGetValue(IELNO, out elref);
            int[] elmt;
            GELMT.TryGetValue(IELNO, out elmt);
            int itype = elmt[2];
            int nog1 = elmt[3];
            int nog2 = elmt[4];
            double[] ec_i = Tools.GetElmtEcc(IELNO, itype,  ECCBook, ElmtRef);
            double[] A = new double[3];
            double[] B = new double[3];
            double[] ploc;
            NODEXYZ.TryGetValue(nog1, out ploc);
            double[] qloc;
            NODEXYZ.TryGetValue(nog2, out qloc);
            // A and B are the end nodes shifted by their offsets; the local x axis runs from A to
            // B.
            A[0] = ploc[0] + ec_i[0];
            A[1] = ploc[1] + ec_i[1];
            A[2] = ploc[2] + ec_i[2];

            B[0] = qloc[0] + ec_i[3];
            B[1] = qloc[1] + ec_i[4];
            B[2] = qloc[2] + ec_i[5];

            double[] R0 = new double[3];
            double[] R2 = new double[3];
            double[] R1 = new double[3];
            R0[0] = B[0] - A[0];
            R0[1] = B[1] - A[1];
            R0[2] = B[2] - A[2];
            // sqL is the length of the shifted axis and scales rpos to a distance below.
            double s = Tools.dot_product(R0, R0, 3);
            double sqL = Math.Sqrt(s);
            R0 = Tools.vector_normalized(R0, 3); // unit vector of X -direction

            // Index 12 of the reference record is the orientation vector id; zero or less falls
            // back to the global axes.
            int igu = elref[12];

            if (igu > 0)
            {
                // R1 is the array stored in ElmtGUNIV itself, so normalizing it in place rewrites
                // that entry.
                ElmtGUNIV.TryGetValue(igu, out R1);
                // Unit vector of Y -direction
                R1 = Tools.vector_normalized(R1, 3);
                // z = y_ref x x and then y = x x z gives three orthonormal axes even when the
                // reference vector is not perpendicular to the member; an axis along global X with
                // reference global Y yields R2 = (0,0,-1) and R1 = (0,1,0).
                R2 = Tools.cross_product(R1, R0, 3);
                // Unit vector of Z -direction 
                R2 = Tools.vector_normalized(R2, 3);
                R1 = Tools.cross_product(R0, R2, 3);// 
                R1 = Tools.vector_normalized(R1, 3);// Unit vector of Y -direction
            }
            else
            {
                double[] e1 = { 1.0, 0.0, 0.0 };
                double[] e2 = { 0.0, 1.0, 0.0 };
                double[] e3 = { 0.0, 0.0, 1.0 };
                // angle is the cosine between the member axis and global Z; when the axis is
                // vertical (squared cosine within 1e-10 of 1) global Y stands in, since Z x axis
                // would vanish.
                double angle = Tools.dot_product(e3, R0, 3);
                if (Math.Abs(angle * angle - 1) < 1e-10)
                {
                    R1 = e2;
                    R2 = Tools.cross_product(R1, R0, 3);
                    R2 = Tools.vector_normalized(R2, 3);
                    R1 = Tools.cross_product(R0, R2, 3);
                    R1 = Tools.vector_normalized(R1, 3);

                }
                else
                {
                    // For a non-vertical axis R2 = Z x axis is horizontal; an axis along global X
                    // gives R2 = (0,1,0) and R1 = (0,0,1).
                    R2 = Tools.cross_product(e3, R0, 3);
                    R2 = Tools.vector_normalized(R2, 3);
                    R1 = Tools.cross_product(R0, R2, 3);
                    R1 = Tools.vector_normalized(R1, 3);
                }
            }

            // Rows of TRBEAM are x, R2 and R1 in that order, so vecTransform maps a global vector
            // to its axial, R2 and R1 components.
            double[,] TRBEAM = new double[3, 3];
            for (int i = 0; i < 3; i++)
            {
                TRBEAM[0, i] = R0[i];
                TRBEAM[1, i] = R2[i];
                TRBEAM[2, i] = R1[i];
            }

            //Get member Distributed Loads
            List<double[]> mbeLoads;
            // A missing entry leaves mbeLoads null and the Count() call below throws.
            BELineLoads.TryGetValue(IELNO, out mbeLoads);

            //Get element forces
            double[,] elmtf;
            ElmtForces.TryGetValue(IELNO, out elmtf);
            double[] f = new double[6];
            double[] dists = new double[6];
            for (int i = 0; i < 6; i++)
            {
                // Only column 0 of the element force matrix is used, the values at the first end.
                f[i] = elmtf[i, 0];
                dists[i] = 0;
            }

            //    Compute the coordinates of the starting point and ending point
            //    in the local X-direction

            double[] R0new = Tools.PointProjonLine(ploc, A, B); // Global position
            // Projecting the unshifted nodes onto the shifted axis shows how far the offsets move
            // the real ends along the member.
            double[] R1new = Tools.PointProjonLine(qloc, A, B); // Global position

            double[] off0 = new double[3];
            double[] off1 = new double[3];
            double[] offst = new double[3];
            for (int i = 0; i < 3; i++)
            {
                off0[i] = R0new[i] - A[i];
                off1[i] = R1new[i] - A[i];
                offst[i] = R1new[i] - B[i];
            }

            // len0 and len1 are the projected node positions as fractions of the axis length;
            // distA and distB are their distances from A and B, made negative when the projection
            // lies past A towards B or short of B.
            double len0 = Tools.dot_product(off0, R0, 3) / sqL;
            double len1 = Tools.dot_product(off1, R0, 3) / sqL;
            double distA = Tools.dot_product(off0, off0, 3);
            double distB = Tools.dot_product(offst, offst, 3);
            distA = Math.Sqrt(distA);
            distB = Math.Sqrt(distB);
            if (len0 > 0.000001)
            {
                distA = -distA;
            }
            if (len1 < 0.999999)
            {
                distB = -distB;
            }
            // locd is the distance from A to the requested point; rpos = 0.25 on an axis of length
            // 4 gives 1.
            double locd = sqL * rpos;

            // Rotate the forces such that they are in the Local X (starting at A to B direction)
            double f4 = f[1];
            double f5 = f[2];
            // Moments at locd from the first-end forces: dists[4] = f[4] - f[2]*locd and dists[5]
            // = f[5] + f[1]*locd, so f[2]=10, f[4]=0 and locd=2 give -20. Index 3 and the three
            // forces carry over unchanged.
            dists[4] = f[4] - f5 * locd;
            dists[5] = f[5] + f4 * locd;

            dists[0] = f[0];
            dists[1] = f[1];
            dists[2] = f[2];
            dists[3] = f[3];

            int icount = mbeLoads.Count();
            for (int ii = 0; ii < icount; ii++)
            {

                double[] locA = new double[3];
                double[] locB = new double[3];
                double[] resG = new double[3];
                double[] resL = new double[3];

                double[] loads = mbeLoads[ii];

                int icont = (int)loads[0];
                int idir = (int)loads[1];
                int iform = (int)loads[2];
                // Fields 10..12 hold the load values at its start and fields 13..15 at its end, in
                // global axes; TRBEAM turns both into local components.
                locA[0] = loads[10];
                locA[1] = loads[11];
                locA[2] = loads[12];

                locB[0] = loads[13];
                locB[1] = loads[14];
                locB[2] = loads[15];
                resG = Tools.vecTransform(TRBEAM, locA, 3, 3);
                resL = Tools.vecTransform(TRBEAM, locB, 3, 3);
                // cpos is where the load starts along the axis, field 6 corrected by distA and
                // clamped at 0; dpos is where it ends, measured back by field 7 from sqL + distB.
                double cpos = loads[6] - distA;
                if (cpos < 0) { cpos = 0; }
                double dpos = sqL + distB - loads[7];
                // A load that starts beyond the point or ends before A adds nothing.
                if ((locd < cpos) || (dpos < 0))
                {
                    continue;
                }
                double ell = dpos - cpos;
                double s1 = locd - cpos;
                double l0 = resG[0];
                double l1 = resL[0];
                double l2 = resG[1];
                double l3 = resL[1];
                double l4 = resG[2];
                double l5 = resL[2];

                // The point lies inside the loaded span, so the integrals run from cpos to locd.
                // ll is the load extrapolated to x = 0 and dll its slope, q(x) = ll + dll*x; l0=2,
                // l1=4, cpos=1 and dpos=3 give dll=1 and ll=1.
                if (locd < dpos)
                {
                    double dll = (l1 - l0) / ell;
                    double ll = l0 - cpos * (l1 - l0) / ell;
                    // Axial and R1-side components subtract the integral of q, while the R2-side
                    // component adds it.
                    dists[0] = dists[0] - ll * (locd - cpos) - dll * (Math.Pow(locd, 2) - Math.Pow(cpos, 2)) * 0.5;

                    dll = (l3 - l2) / ell;
                    ll = l2 - cpos * (l3 - l2) / ell;
                    dists[1] = dists[1] + ll * (locd - cpos) + dll * (Math.Pow(locd, 2) - Math.Pow(cpos, 2)) * 0.5;

                    dll = (l5 - l4) / ell;
                    ll = l4 - cpos * (l5 - l4) / ell;
                    dists[2] = dists[2] - ll * (locd - cpos) - dll * (Math.Pow(locd, 2) - Math.Pow(cpos, 2)) * 0.5;

                    dll = (l5 - l4) / ell;
                    ll = l4 - cpos * dll;
                    double llst = ll - locd * dll;
                    // Moment term written out from the integral of (locd - x)*q(x) over
                    // cpos..locd: with llst = ll - locd*dll it expands to ll*locd*dx -
                    // llst*d(x^2)/2 - dll*d(x^3)/3.
                    dists[4] = dists[4] + ll * locd * (locd - cpos) - llst * (Math.Pow(locd, 2) - Math.Pow(cpos, 2)) / 2
                        - dll * (Math.Pow(locd, 3) - Math.Pow(cpos, 3)) / 3;

                    dll = (l3 - l2) / ell;
                    ll = l2 - cpos * dll;
                    llst = ll - locd * dll;
                    dists[5] = dists[5] + ll * locd * (locd - cpos) - llst * (Math.Pow(locd, 2) - Math.Pow(cpos, 2)) / 2
                        - dll * (Math.Pow(locd, 3) - Math.Pow(cpos, 3)) / 3;
                }
                else
                {
                    // The whole load lies before the point, so the same integrals stop at dpos
                    // while the lever arm is still measured to locd.
                    double s2 = locd - dpos;
                    double dll = (l1 - l0) / ell;
                    double ll = l0 - cpos * (l1 - l0) / ell;
                    dists[0] = dists[0] - ll * (dpos - cpos) - dll * (Math.Pow(dpos, 2) - Math.Pow(cpos, 2)) * 0.5;

                    dll = (l3 - l2) / ell;
                    ll = l2 - cpos * (l3 - l2) / ell;
                    dists[1] = dists[1] + ll * (dpos - cpos) + dll * (Math.Pow(dpos, 2) - Math.Pow(cpos, 2)) * 0.5;

                    dll = (l5 - l4) / ell;
                    ll = l4 - cpos * (l5 - l4) / ell;
                    dists[2] = dists[2] - ll * (dpos - cpos) - dll * (Math.Pow(dpos, 2) - Math.Pow(cpos, 2)) * 0.5;

                    dll = (l5 - l4) / ell;
                    ll = l4 - cpos * dll;
                    double llst = ll - locd * dll;
                    dists[4] = dists[4] + ll * locd * (dpos - cpos) - llst * (Math.Pow(dpos, 2) - Math.Pow(cpos, 2)) / 2
                        - dll * (Math.Pow(dpos, 3) - Math.Pow(cpos, 3)) / 3;

                    dll = (l3 - l2) / ell;
                    ll = l2 - cpos * dll;
                    llst = ll - locd * dll;
                    dists[5] = dists[5] + ll * locd * (dpos - cpos) - llst * (Math.Pow(dpos, 2) - Math.Pow(cpos, 2)) / 2
                        - dll * (Math.Pow(dpos, 3) - Math.Pow(cpos, 3)) / 3;

                }
            }
            // An empty line in the log follows each element's output.
            logFile.WriteLine();
            return dists;
        }

        public static double[] CalOneElementInternalForces(int IELNO, double rpos,
                                                IDictionary<int, int[]> GELMT,IDictionary<int, int[]> ElmtRef, 
                                                IDictionary<int, double[]> NODEXYZ,
                                                IDictionary<int, double[]> ECCBook, IDictionary<int, double[]> ElmtGUNIV,
                                                double[,] elmtf, List<double[]> LLOADS)
        {
            // Same calculation as GetElementInternalForces, except that the end-force matrix and
            // the load list are passed in directly instead of being looked up, and nothing is
            // logged.
            int[] elref;
            ElmtRef.TryGetValue(IELNO, out elref);
            int[] elmt;
            GELMT.TryGetValue(IELNO, out elmt);
            int itype = elmt[2];
            int nog1 = elmt[3];
            int nog2 = elmt[4];
            double[] ec_i = Tools.GetElmtEcc(IELNO, itype, ECCBook, ElmtRef);
            double[] A = new double[3];
            double[] B = new double[3];
            double[] ploc;
            NODEXYZ.TryGetValue(nog1, out ploc);
            double[] qloc;
            NODEXYZ.TryGetValue(nog2, out qloc);
            A[0] = ploc[0] + ec_i[0];
            A[1] = ploc[1] + ec_i[1];
            A[2] = ploc[2] + ec_i[2];

            B[0] = qloc[0] + ec_i[3];
            B[1] = qloc[1] + ec_i[4];
            B[2] = qloc[2] + ec_i[5];

            double[] R0 = new double[3];
            double[] R2 = new double[3];
            double[] R1 = new double[3];
            R0[0] = B[0] - A[0];
            R0[1] = B[1] - A[1];
            R0[2] = B[2] - A[2];
            double s = Tools.dot_product(R0, R0, 3);
            double sqL = Math.Sqrt(s);
            R0 = Tools.vector_normalized(R0, 3); // unit vector of X -direction

            int igu = elref[12];

            if (igu > 0)
            {
                // As in GetElementInternalForces, normalizing R1 here rewrites the vector stored
                // in ElmtGUNIV.
                ElmtGUNIV.TryGetValue(igu, out R1);
                // Unit vector of Y -direction
                R1 = Tools.vector_normalized(R1, 3);
                R2 = Tools.cross_product(R1, R0, 3);
                // Unit vector of Z -direction 
                R2 = Tools.vector_normalized(R2, 3);
                R1 = Tools.cross_product(R0, R2, 3);// 
                R1 = Tools.vector_normalized(R1, 3);// Unit vector of Y -direction
            }
            else
            {
                double[] e1 = { 1.0, 0.0, 0.0 };
                double[] e2 = { 0.0, 1.0, 0.0 };
                double[] e3 = { 0.0, 0.0, 1.0 };
                double angle = Tools.dot_product(e3, R0, 3);
                if (Math.Abs(angle * angle - 1) < 1e-10)
                {
                    R1 = e2;
                    R2 = Tools.cross_product(R1, R0, 3);
                    R2 = Tools.vector_normalized(R2, 3);
                    R1 = Tools.cross_product(R0, R2, 3);
                    R1 = Tools.vector_normalized(R1, 3);

                }
                else
                {
                    R2 = Tools.cross_product(e3, R0, 3);
                    R2 = Tools.vector_normalized(R2, 3);
                    R1 = Tools.cross_product(R0, R2, 3);
                    R1 = Tools.vector_normalized(R1, 3);
                }
            }

            double[,] TRBEAM = new double[3, 3];
            for (int i = 0; i < 3; i++)
            {
                TRBEAM[0, i] = R0[i];
                TRBEAM[1, i] = R2[i];
                TRBEAM[2, i] = R1[i];
            }

            double[] f = new double[6];
            double[] dists = new double[6];
            for (int i = 0; i < 6; i++)
            {
                // elmtf must have at least six rows; only its column 0 is read.
                f[i] = elmtf[i, 0];
                dists[i] = 0;
            }

            //    Compute the coordinates of the starting point and ending point
            //    in the local X-direction

            double[] R0new = Tools.PointProjonLine(ploc, A, B);
            double[] R1new = Tools.PointProjonLine(qloc, A, B);
            double[] off0 = new double[3];
            double[] off1 = new double[3];
            double[] offst = new double[3];
            for (int i = 0; i < 3; i++)
            {
                off0[i] = R0new[i] - A[i];
                off1[i] = R1new[i] - A[i];
                offst[i] = R1new[i] - B[i];
            }

            double len0 = Tools.dot_product(off0, R0, 3) / sqL;
            double len1 = Tools.dot_product(off1, R0, 3) / sqL;
            double distA = Tools.dot_product(off0, off0, 3);
            double distB = Tools.dot_product(offst, offst, 3);
            distA = Math.Sqrt(distA);
            distB = Math.Sqrt(distB);
            if (len0 > 0.000001)
            {
                distA = -distA;
            }
            if (len1 < 0.999999)
            {
                distB = -distB;
            }
            double locd = sqL * rpos;

            // Rotate the forces such that they are in the Local X (starting at A to B direction)
            double f4 = f[1];
            double f5 = f[2];
            dists[4] = f[4] - f5 * locd;
            dists[5] = f[5] + f4 * locd;

            dists[0] = f[0];
            dists[1] = f[1];
            dists[2] = f[2];
            dists[3] = f[3];

            // LLOADS must not be null; an empty list leaves only the transfer of the end forces.
            int icount = LLOADS.Count;
            for (int ii = 0; ii < icount; ii++)
            {

                double[] locA = new double[3];
                double[] locB = new double[3];
                double[] resG = new double[3];
                double[] resL = new double[3];

                double[] loads = LLOADS[ii];

                int icont = (int)loads[0];
                int idir = (int)loads[1];
                int iform = (int)loads[2];
                locA[0] = loads[10];
                locA[1] = loads[11];
                locA[2] = loads[12];

                locB[0] = loads[13];
                locB[1] = loads[14];
                locB[2] = loads[15];
                resG = Tools.vecTransform(TRBEAM, locA, 3, 3);
                resL = Tools.vecTransform(TRBEAM, locB, 3, 3);
                // Load start and end positions are clamped and offset exactly as in
                // GetElementInternalForces.
                double cpos = loads[6] - distA;
                if (cpos < 0) { cpos = 0; }
                double dpos = sqL + distB - loads[7];
                if ((locd < cpos) || (dpos < 0))
                {
                    continue;
                }
                double ell = dpos - cpos;
                double s1 = locd - cpos;
                double l0 = resG[0];
                double l1 = resL[0];
                double l2 = resG[1];
                double l3 = resL[1];
                double l4 = resG[2];
                double l5 = resL[2];
                //If load position is within the given positoon
                if (locd < dpos)
                {
                    double dll = (l1 - l0) / ell;
                    double ll = l0 - cpos * (l1 - l0) / ell;
                    dists[0] = dists[0] - ll * (locd - cpos) - dll * (Math.Pow(locd, 2) - Math.Pow(cpos, 2)) * 0.5;

                    dll = (l3 - l2) / ell;
                    ll = l2 - cpos * (l3 - l2) / ell;
                    dists[1] = dists[1] + ll * (locd - cpos) + dll * (Math.Pow(locd, 2) - Math.Pow(cpos, 2)) * 0.5;

                    dll = (l5 - l4) / ell;
                    ll = l4 - cpos * (l5 - l4) / ell;
                    dists[2] = dists[2] - ll * (locd - cpos) - dll * (Math.Pow(locd, 2) - Math.Pow(cpos, 2)) * 0.5;

                    dll = (l5 - l4) / ell;
                    ll = l4 - cpos * dll;
                    double llst = ll - locd * dll;
                    // Example: a uniform load 2 over cpos=0..dpos=4 with locd=2 gives dll=0 and
                    // ll=2, the moment term 2*2*2 - 2*4/2 = 4, which equals q*locd^2/2, and the
                    // R1-side force drops by 4.
                    dists[4] = dists[4] + ll * locd * (locd - cpos) - llst * (Math.Pow(locd, 2) - Math.Pow(cpos, 2)) / 2
                        - dll * (Math.Pow(locd, 3) - Math.Pow(cpos, 3)) / 3;

                    dll = (l3 - l2) / ell;
                    ll = l2 - cpos * dll;
                    llst = ll - locd * dll;
                    dists[5] = dists[5] + ll * locd * (locd - cpos) - llst * (Math.Pow(locd, 2) - Math.Pow(cpos, 2)) / 2
                        - dll * (Math.Pow(locd, 3) - Math.Pow(cpos, 3)) / 3;
                }
                else
                {
                    double s2 = locd - dpos;
                    double dll = (l1 - l0) / ell;
                    double ll = l0 - cpos * (l1 - l0) / ell;
                    dists[0] = dists[0] - ll * (dpos - cpos) - dll * (Math.Pow(dpos, 2) - Math.Pow(cpos, 2)) * 0.5;

                    dll = (l3 - l2) / ell;
                    ll = l2 - cpos * (l3 - l2) / ell;
                    dists[1] = dists[1] + ll * (dpos - cpos) + dll * (Math.Pow(dpos, 2) - Math.Pow(cpos, 2)) * 0.5;

                    dll = (l5 - l4) / ell;
                    ll = l4 - cpos * (l5 - l4) / ell;
                    dists[2] = dists[2] - ll * (dpos - cpos) - dll * (Math.Pow(dpos, 2) - Math.Pow(cpos, 2)) * 0.5;

                    dll = (l5 - l4) / ell;
                    ll = l4 - cpos * dll;
                    double llst = ll - locd * dll;
                    dists[4] = dists[4] + ll * locd * (dpos - cpos) - llst * (Math.Pow(dpos, 2) - Math.Pow(cpos, 2)) / 2
                        - dll * (Math.Pow(dpos, 3) - Math.Pow(cpos, 3)) / 3;

                    dll = (l3 - l2) / ell;
                    ll = l2 - cpos * dll;
                    llst = ll - locd * dll;
                    dists[5] = dists[5] + ll * locd * (dpos - cpos) - llst * (Math.Pow(dpos, 2) - Math.Pow(cpos, 2)) / 2
                        - dll * (Math.Pow(dpos, 3) - Math.Pow(cpos, 3)) / 3;

                }
            }
            return dists;
        }



        /// <summary>
        /// Builds only the axis matrix, with the same offset, orientation and row order as the
        /// force routines, and returns it through TRBEAM.
        /// </summary>
        public static void GetElementTransform(int IELNO,IDictionary<int, int[]> GELMT, 
                                                IDictionary<int, int[]> ElmtRef, IDictionary<int, double[]> NODEXYZ,
                                                IDictionary<int, double[]> ECCBook, IDictionary<int, double[]> ElmtGUNIV,
                                                out double[,] TRBEAM)
        {
            int[] elref;
            ElmtRef.TryGetValue(IELNO, out elref);
            int[] elmt;
            GELMT.TryGetValue(IELNO, out elmt);
            int itype = elmt[2];
            int nog1 = elmt[3];
            int nog2 = elmt[4];
            double[] ec_i = Tools.GetElmtEcc(IELNO, itype, ECCBook, ElmtRef);
            double[] A = new double[3];
            double[] B = new double[3];
            double[] ploc;
            NODEXYZ.TryGetValue(nog1, out ploc);
            double[] qloc;
            NODEXYZ.TryGetValue(nog2, out qloc);
            A[0] = ploc[0] + ec_i[0];
            A[1] = ploc[1] + ec_i[1];
            A[2] = ploc[2] + ec_i[2];

            B[0] = qloc[0] + ec_i[3];
            B[1] = qloc[1] + ec_i[4];
            B[2] = qloc[2] + ec_i[5];

            double[] R0 = new double[3];
            double[] R2 = new double[3];
            double[] R1 = new double[3];
            R0[0] = B[0] - A[0];
            R0[1] = B[1] - A[1];
            R0[2] = B[2] - A[2];
            double s = Tools.dot_product(R0, R0, 3);
            double sqL = Math.Sqrt(s);
            R0 = Tools.vector_normalized(R0, 3); // unit vector of X -direction

            int igu = elref[12];

            if (igu > 0)
            {
                // The orientation vector comes from ElmtGUNIV and is normalized in place, as in
                // the force routines.
                ElmtGUNIV.TryGetValue(igu, out R1);
                // Unit vector of Y -direction
                R1 = Tools.vector_normalized(R1, 3);
                R2 = Tools.cross_product(R1, R0, 3);
                // Unit vector of Z -direction 
                R2 = Tools.vector_normalized(R2, 3);
                R1 = Tools.cross_product(R0, R2, 3);// 
                R1 = Tools.vector_normalized(R1, 3);// Unit vector of Y -direction
            }
            else
            {
                double[] e1 = { 1.0, 0.0, 0.0 };
                double[] e2 = { 0.0, 1.0, 0.0 };
                double[] e3 = { 0.0, 0.0, 1.0 };
                double angle = Tools.dot_product(e3, R0, 3);
                if (Math.Abs(angle * angle - 1) < 1e-10)
                {
                    R1 = e2;
                    R2 = Tools.cross_product(R1, R0, 3);
                    R2 = Tools.vector_normalized(R2, 3);
                    R1 = Tools.cross_product(R0, R2, 3);
                    R1 = Tools.vector_normalized(R1, 3);

                }
                else
                {
                    R2 = Tools.cross_product(e3, R0, 3);
                    R2 = Tools.vector_normalized(R2, 3);
                    R1 = Tools.cross_product(R0, R2, 3);
                    R1 = Tools.vector_normalized(R1, 3);
                }
            }
            // Rows are local x, R2 and R1, matching the matrix used inside
            // GetElementInternalForces.
            TRBEAM = new double[3, 3];
            for (int i = 0; i < 3; i++)
            {
                TRBEAM[0, i] = R0[i];
                TRBEAM[1, i] = R2[i];
                TRBEAM[2, i] = R1[i];
            }

        }

        /// <summary>
        /// Estimates a critical load for a member made of segments with their own stiffness as the
        /// ratio of the integral of (y')^2 to the integral of y^2/EI for an assumed deflected
        /// shape. Two shapes are tried, x^4 - 2Lx^3 + L^3x and sin(pi*x/L), both zero at the ends,
        /// and the smaller result is returned.
        /// </summary>
        public static double GetBeamColumnBucklingLoad(List<double> ElmtLength, List<double> ElmtArea,
            List<double> ElmtEmod,List<double> ElmtMOI)
        {
            double MemberLength = 0;
            double PI = 3.1415926;
            double PCR = 0;
            int num_el = ElmtLength.Count();
            for (int e = 0; e < num_el; e++)
            {
                double el = ElmtLength[e];
                MemberLength += el;
            }
            double s0 = 0;
            double s1 = 0;
            double integralAB = 0;
            double integralPL = 0;
            double TMOM = 0;
            double TPCR = 0;
            // dx is the target error passed to the adaptive trapezium integration, not a step
            // size.
            double dx = 0.00001;

            for (int e = 0; e < num_el; e++)
            {
                double el = ElmtLength[e];
                double emod = ElmtEmod[e];
                double area = ElmtArea[e];
                double moi = ElmtMOI[e];
                // em1 = 1/(2EI) weights the segment; a zero modulus or inertia makes it infinite.
                double em1 = 1 / (2 * emod * moi);
                // s0..s1 is the segment's span measured from the member's first end, so the four
                // lists must be in member order and of equal length.
                s0 = s1;
                s1 = s0 + el;

                integralAB = NewtonCotesTrapeziumRule.IntegrateAdaptive(x =>
                    Math.Pow((Math.Pow(x, 4) - 2 * MemberLength * Math.Pow(x, 3) + Math.Pow(MemberLength, 3) * x), 2), s0, s1, dx);
                TMOM = TMOM + em1 * integralAB;
                integralPL = NewtonCotesTrapeziumRule.IntegrateAdaptive(x =>
                    Math.Pow(Math.Sin(PI * x / MemberLength), 2), s0, s1, dx);
                TPCR = TPCR + em1 * integralPL;

            }

            // The factor 0.5 here matches the 1/2 inside em1, so it cancels in the ratio.
            double integrala = 0.5 * NewtonCotesTrapeziumRule.IntegrateAdaptive(x =>
                Math.Pow(4 * Math.Pow(x, 3) - 6 * MemberLength * Math.Pow(x, 2) + Math.Pow(MemberLength, 3), 2), 0, MemberLength, dx);

            double pcr1 = integrala / TMOM;

            double integralp = 0.5 * NewtonCotesTrapeziumRule.IntegrateAdaptive(x =>
                Math.Pow(PI / MemberLength * Math.Cos(PI * x / MemberLength), 2), 0, MemberLength, dx);

            double pcr2 = integralp / TPCR;
            // For a uniform member the sine shape gives pi^2*EI/L^2, since both of its integrals
            // equal L/2 apart from the EI factor.
            PCR = Math.Min(pcr1, pcr2);
            return PCR;
        }

        public static IDictionary<int, int> GetElement_ISCON_Map(IDictionary<int, double[]> SCONCEPT, IDictionary<int, int[]> SCONMESH)
        {
            // Maps each element to the concept whose mesh list contains it, taking only concepts
            // whose field 4 is 0; for an element shared by concepts, the first in SCONCEPT
            // enumeration order wins.
            IDictionary<int, int> ElCon = new Dictionary<int, int>();
            foreach (KeyValuePair<int, double[]> kvp in SCONCEPT)
            {
                int key = kvp.Key;
                double[] concept = kvp.Value;
                int numcomp = (int)concept[0];
                int iscon_N = (int)concept[1];
                int nsubcon = (int)concept[2];
                int numMeshes = (int)concept[3];
                int ielmlip = (int)concept[4];
                if (ielmlip == 0)
                {
                    // The concept is looked up again by its field 1, which GetSCONC uses as the
                    // key.
                    List<int> meshElement = GetElementListofConceptBeam(iscon_N, SCONCEPT, SCONMESH);
                    foreach (int elem in meshElement)
                    {
                        if (!ElCon.ContainsKey(elem))
                        {
                            ElCon.Add(new KeyValuePair<int, int>(elem, iscon_N));
                        }
                    }
                }

            }
            return ElCon;
        }

        public static IDictionary<int, int> GetElement_ChildISCON_Map(IDictionary<int,double[]> SCONCEPT, IDictionary<int, int[]> SCONMESH)
        {
            // Maps each element to the id of the mesh record that lists it, reading the {type,
            // count, elements...} arrays from GetSCONMESH; mesh types are not filtered here.
            IDictionary<int, int> ElCon = new Dictionary<int, int>();
            foreach (KeyValuePair<int,int[]> kvp in SCONMESH)
            {
                int key = kvp.Key;
                int[] mesh = kvp.Value;
                int itype = mesh[0];// the beam could be half 180
                int nelm = mesh[1];
                // Elements occupy indices 2..nelm+1 of the mesh array.
                for(int i = 2; i <= nelm + 1; i++)
                {
                    int elmt = mesh[i];
                    // Make sure we have the parent id not the child
                    if (!ElCon.ContainsKey(elmt))
                    {
                        ElCon.Add(new KeyValuePair<int, int>(elmt, key));
                    }
                }

            }
            return ElCon;
        }

        public static IDictionary<int, List<int>> GetISCON_ElmtList_Map(IDictionary<int, double[]> SCONCEPT, IDictionary<int, int[]> SCONMESH,
            out IDictionary<int, int> ChildISCON_parent)
        {
            // Splits concepts by field 4: zero gives a concept-to-element-list entry, non-zero
            // records the concept with its field-4 value in ChildISCON_parent.
            IDictionary<int, List<int>> ElCon = new Dictionary<int, List<int>>();
            ChildISCON_parent = new Dictionary<int, int>();
            foreach (KeyValuePair<int, double[]> kvp in SCONCEPT)
            {
                int key = kvp.Key;
                double[] concept = kvp.Value;
                int numcomp = (int)concept[0];
                int iscon_N = (int)concept[1];
                int nsubcon = (int)concept[2];
                int numMeshes = (int)concept[3];
                int ielmlip = (int)concept[4];
                if (ielmlip == 0)
                {
                    List<int> meshElement = GetElementListofConceptBeam(iscon_N, SCONCEPT, SCONMESH);
                    if (!ElCon.ContainsKey(iscon_N))
                    {
                        ElCon.Add(new KeyValuePair<int, List<int>>(iscon_N, meshElement));
                    }
                }
                else
                {
                    if (!ChildISCON_parent.ContainsKey(iscon_N))
                    {
                        ChildISCON_parent.Add(new KeyValuePair<int, int>(iscon_N,ielmlip));
                    }
                }
            }
            return ElCon;
        }
        

        //Reverse the order of the array
        public static double[] ReverseArray(double[] f)
        {
            // Returns a new array in reverse order; f itself is left unchanged.
            int nf = f.Length;
            double[] ff = new double[nf];
            for (int i = 0; i < nf; i++)
            {
                ff[i] = f[nf - i - 1];
            }
            return ff;
        }
        //Linear interpolation with linear extrapolation outside the range
        public static double[] SPCInterpolate(double[] f, double[] x, double[] y)
        {
            // Piecewise-linear interpolation of y over x at each f, using the first or last
            // segment's slope outside the range. x must ascend and hold at least two points;
            // x={1,2}, y={10,20} and f=3 give 30.
            int nx = x.Length;
            int nf = f.Length;
            double[] sff = new double[nf];
            for (int i = 0; i < nf; i++)
            {
                if (f[i] < x[0])
                {
                    sff[i] = y[0] - (x[0] - f[i]) * (y[1] - y[0]) / (x[1] - x[0]);
                }
                else if (f[i] > x[nx - 1])
                {
                    sff[i] = y[nx - 1] + (f[i] - x[nx - 1]) * (y[nx - 1] - y[nx - 2]) / (x[nx - 1] - x[nx - 2]);
                }
                else
                {
                    // The loop does not stop at the first match, so a value equal to an inner x
                    // point is set by both neighbouring segments, which agree on y at that point.
                    for (int n = 0; n < nx - 1; n++)
                    {
                        if (f[i] >= x[n] && f[i] <= x[n + 1])
                        {
                            sff[i] = y[n] + (f[i] - x[n]) * (y[n + 1] - y[n]) / (x[n + 1] - x[n]);
                        }
                    }
                }
            }
            return sff;
        }

        public static double[] SPC_LogInterpolate(double[] f, double[] x, double[] y)
        {
            // Interpolates linearly in log10-log10 space, a power law between neighbouring points,
            // and holds the end values outside the range instead of extrapolating. All x, y and
            // in-range f values must be positive; x={1,100}, y={1,10000} and f=10 give 100.
            int nx = x.Length;
            int nf = f.Length;
            double[] sff = new double[nf];
            for (int i = 0; i < nf; i++)
            {
                if (f[i] < x[0])
                {
                    sff[i] = y[0];
                }
                else if (f[i] > x[nx - 1])
                {
                    sff[i] = y[nx - 1];
                }
                else
                {
                    for (int n = 0; n < nx - 1; n++)
                    {
                        if (f[i] >= x[n] && f[i] <= x[n + 1])
                        {
                            double ss = Math.Log10(y[n]) + (Math.Log10(f[i]) - Math.Log10(x[n])) * (Math.Log10(y[n + 1]) - Math.Log10(y[n])) / (Math.Log10(x[n + 1]) - Math.Log10(x[n]));
                            sff[i] =Math.Pow(10, ss);
                        }
                    }
                }
            }
            return sff;
        }


        //Concept
        public static IDictionary<int, double[]> GetSCONC(List<ISifData> listOfSCONCEPT)
        {
            // Copies each whole record, length from field 0, keyed by concept id in field 1;
            // GetElementListofConceptBeam reads fields 0..6 and the mesh ids after them.
            IDictionary<int, double[]> SCONC = new Dictionary<int, double[]>();

            foreach (var data in listOfSCONCEPT)
            {
                var dataVar = data.Data;
                int nloc = (int)dataVar[0];
                int iscon = (int)dataVar[1];
                double[] conc = new double[nloc];
                for (int i = 0; i < nloc; i++)
                {
                    conc[i] = dataVar[i];
                }
                if (!(SCONC.ContainsKey(iscon)))
                {
                    SCONC.Add(new KeyValuePair<int, double[]>(iscon, conc));
                }
            }
            return SCONC;
        }

        //Mesh loc
        public static IDictionary<int, int[]> GetSCONMESH(List<ISifData> listofSCONmesh)
        {
            // Flattens all groups of a mesh card into one array {type, element count,
            // elements...}; groups start after field 2, each with a type and a count followed by
            // that many element numbers.
            IDictionary<int, int[]> SCONmesh = new Dictionary<int, int[]>();

            foreach (var data in listofSCONmesh)
            {
                var dataVar = data.Data;
                int numLoc = (int)dataVar[0];
                int IMESH = (int)dataVar[1];
                int nummesh = (int)dataVar[2];
                int[] mesh = new int[numLoc];

                int ind = 1;
                int nfbe = 2;
                for (int i = 1; i <= nummesh; i++)
                {
                    int itype = (int)dataVar[nfbe + 1];
                    // mesh[0] ends up holding the type of the last group when there are several.
                    mesh[0] = itype;
                    int imeshm = (int)dataVar[nfbe + 2];
                    nfbe = nfbe + 2;
                    for (int j = 1; j <= imeshm; j++)
                    {
                        ind++;
                        // Element numbers fill indices 2 upward; field 0 must leave room for all
                        // of them plus two. Fields {len, id, 2, 2, 2, 11, 12, 2, 1, 13} give {2,
                        // 3, 11, 12, 13}.
                        mesh[ind] = (int)dataVar[nfbe + j];
                    }
                    nfbe = nfbe + imeshm;
                }
                mesh[1] = ind - 1; // Number of elements       
                if (!(SCONmesh.ContainsKey(IMESH)))
                {
                    SCONmesh.Add(new KeyValuePair<int, int[]>(IMESH, mesh));
                }
            }
            return SCONmesh;
        }

        //GELMNT1
        public static IDictionary<int, int[]> GetELement(List<ISifData> listOfGELMNT1)
        {
            // Turns element cards into {field 1, element type, node count, nodes..., field 4},
            // keyed by the element number in field 2; the first card per element wins.
            IDictionary<int, int[]> GELMT = new Dictionary<int, int[]>();

            foreach (var data in listOfGELMNT1)
            {
                var dataVar = data.Data;
                int iDim = (int)dataVar[0];
                int lScno = (int)dataVar[1];
                int IELNO = (int)dataVar[2];
                int ITYPEL = (int)dataVar[3];
                int NOPMAIN = (int)dataVar[4];

                // Types not listed in the switch keep a node count of 0, so no nodes are copied
                // and field 4 goes to index 3.
                int NOD = 0;
                switch (ITYPEL)
                {
                    case 15: //BEAM33
                        NOD = 2;
                        break;
                    
                    case 10: //QUAD44
                        NOD = 2;
                        break;
                    case 11:  //TRIA3
                        NOD = 1;
                        break;
                    case 18:  //LINK23
                        NOD = 1;
                        break;
                    case 24: //TRIA64
                        NOD = 4;
                        break;
                    case 40:  //BEAM180
                        NOD = 2;
                        break;
                }
                int[] elmt = new int[iDim];
                // SCNO
                elmt[0] = lScno;
                // IETYPE
                elmt[1] = ITYPEL;
                // Node numbers - starts from 2
                elmt[2] = NOD;
                // Node numbers come from fields 5 to 4+NOD; a type-15 element stores them at
                // indices 3 and 4 and field 4 at index 5.
                for (int i = 1; i <= NOD; i++)
                {
                    elmt[2 + i] = (int)dataVar[4 + i];
                }
                // NOPMAIN
                elmt[2 + NOD + 1] = NOPMAIN;
                if (!(GELMT.ContainsKey(IELNO)))
                {
                    GELMT.Add(new KeyValuePair<int, int[]>(IELNO, elmt));
                }
            }
            return GELMT;
        }

        public static IDictionary<int, int> GetELmtExtIntMap(List<ISifData> listOfGELMNT1)
        {
            // Maps field 1 to the element number in field 2; GetExtElmtID performs the reverse
            // lookup by scanning.
            IDictionary<int, int> ExtIntM = new Dictionary<int, int>();

            foreach (var data in listOfGELMNT1)
            {
                var dataVar = data.Data;
                int iDim = (int)dataVar[0];
                int lScno = (int)dataVar[1];
                int IELNO = (int)dataVar[2];

                if (!(ExtIntM.ContainsKey(lScno)))
                {
                    ExtIntM.Add(new KeyValuePair<int, int>(lScno, IELNO));
                }
            }
            return ExtIntM;

        }
        public static IDictionary<int,int> GetELmtTYAdditional(List<ISifData> listOfGELMNT1)
        {
            // Maps each element number (field 2) to field 4 of its card; the first card per
            // element wins.
            IDictionary<int, int> mapELmtITY = new Dictionary<int, int>();

            foreach (var data in listOfGELMNT1)
            {
                var dataVar = data.Data;
                int iDim = (int)dataVar[0];
                int lScno = (int)dataVar[1];
                int IELNO = (int)dataVar[2];
                int ITYPEL = (int)dataVar[3];
                int NOPMAIN = (int)dataVar[4];

                if (!mapELmtITY.ContainsKey(IELNO))
                {
                    mapELmtITY.Add(new KeyValuePair <int,int> (IELNO,NOPMAIN));
                }
            }
            return mapELmtITY;

        }

        /// <summary>
        /// Linear scan for the first key whose value equals IELNO, or -1 when none does; if several
        /// keys map to the same value, Dictionary enumeration order decides which one is returned.
        /// </summary>
        public static int GetExtElmtID(int IELNO,IDictionary<int, int> ExtIntMap)
        {
            int LID = -1;// NoID
            foreach(KeyValuePair<int,int> kvp in ExtIntMap)
            {
                int elmIO = kvp.Key;
                int intID = kvp.Value;
                if(IELNO== intID)
                {
                    LID = elmIO;
                    break;
                }
            }
            return LID;
        }

        //GELREF1

        public static IDictionary<int, int[]> GetELmtRef(List<ISifData> listOfGELREF1)
        {
            // Keeps each whole record keyed by field 1. Consumers read it by position: index 9 as
            // the section id, 10 and 11 in the offset lookup, 12 as the orientation vector id and
            // 13 onward as per-node entries.
            IDictionary<int, int[]> refelmt = new Dictionary<int, int[]>();

            foreach (var data in listOfGELREF1)
            {
                var dataVar = data.Data;
                int iDim = (int)dataVar[0];
                int lScno = (int)dataVar[1];
                int IELNO = (int)dataVar[2];
                int ILAY = (int)dataVar[3];
                int IMAIN = (int)dataVar[4];
                int IADD = (int)dataVar[5];
                int IBEHAV = (int)dataVar[6];
                int NSIGP = (int)dataVar[7];
                int ISECTM = (int)dataVar[8];
                int ISECTP = (int)dataVar[9];
                // Get the section type -ID to be refered from other cards
                int ISCTYP = (int)dataVar[10];
                // CG Ecc type
                int IECCG = (int)dataVar[11];
                // IGU IGU - unit vector.. orientation.
                int IGU = (int)dataVar[12];
                int[] elref = new int[iDim];
                for (int i = 0; i < iDim; i++)
                {
                    elref[i] = (int)dataVar[i];
                }
                // Make sure not to add elements twice
                if (!(refelmt.ContainsKey(lScno)))
                {
                    refelmt.Add(lScno, elref);
                }
            }
            return refelmt;
        }

        /// <summary>
        /// Returns 3*nnod offsets, xyz per node. A positive elref[11] applies one offset vector to
        /// every node, zero gives all zeros, and a negative value reads per-node vector ids from
        /// elref.
        /// </summary>
        public static double[] GetElmtEcc(int IELNO,int nnod,IDictionary<int, double[]> GECC,IDictionary<int, int[]> Gelref)
        {
            int[] elref;
            Gelref.TryGetValue(IELNO, out elref);
            int ISCTYP = elref[9];
            int ISE = elref[10];
            int IGU = elref[12];
            int IECCG = elref[11];
            // Callers pass the node count from the element map, so a two-node element gets six
            // values, the layout vector_Elements and the length routines expect.
            double[] ecc = new double[3*nnod];
            for (int i = 0; i < ecc.Length; i++)
            {
                ecc[i] = 0.0;
            }
            if (IECCG > 0)
            {
                double[] ECCi;
                GECC.TryGetValue(IECCG, out ECCi);
                for (int j = 0; j < nnod; j++)
                {
                    ecc[3 * j] = ECCi[0];
                    ecc[3 * j + 1] = ECCi[1];
                    ecc[3 * j + 2] = ECCi[2];
                }
                return ecc;
            }
            else if (IECCG == 0)// No EGC
            {
                return ecc;
            }
            // Eccentricities given per node:
            int ifind_hand = 13;
            if (ISCTYP < 0)
            {
                ifind_hand = ifind_hand + nnod;
            }
            if (ISE < 0)
            {
                ifind_hand = ifind_hand + nnod;
            }

            for (int j = 0; j < nnod; j++)
            {
                int IGUI = elref[ifind_hand+j];

            // An id of zero or less leaves that node's offset at zero.
            if (IGUI > 0)
            {
                double[] ECCi;
                GECC.TryGetValue(IGUI, out ECCi);
                ecc[3 * j] = ECCi[0];
                ecc[3 * j + 1] = ECCi[1];
                ecc[3 * j + 2] = ECCi[2];
            }
            else
            {
                ecc[3 * j] = 0.0;
                ecc[3 * j + 1] = 0.0;
                ecc[3 * j + 2] = 0.0;
            }
        }
            return ecc;

        }

            //GECC1
            public static IDictionary<int, double[]> GetGECCEN(List<ISifData> listECC)
        {
            // Maps the vector id in field 1 to its three components in fields 2..4, the vectors
            // GetElmtEcc looks up.
            IDictionary<int, double[]> EccDict = new Dictionary<int, double[]>();

            foreach (var data in listECC)
            {
                var dataVar = data.Data;
                int iDim = (int)dataVar[0];
                int IGUVEC = (int)dataVar[1];
                double[] ECC = { dataVar[2], dataVar[3], dataVar[4] };
                if (!EccDict.ContainsKey(IGUVEC))
                {
                    EccDict.Add(IGUVEC,ECC);     
                }
            }
            return EccDict;
        }


        public static IDictionary<int, double[]> GetGBEAMG(List<ISifData> listGBEAMG)
        {
            // Copies each whole record, length from field 0, keyed by field 1; the first record
            // per key wins.
            IDictionary<int, double[]> BGMap = new Dictionary<int, double[]>();

            foreach (var data in listGBEAMG)
            {
                var dataVar = data.Data;
                int idim = (int)dataVar[0];
                int irbgm = (int)dataVar[1];
                double[] v = new double[idim];
                for (int i = 0; i < idim; i++)
                {
                    v[i] = dataVar[i];
                }
                if (!(BGMap.ContainsKey(irbgm)))
                {
                    BGMap.Add(new KeyValuePair<int, double[]>(irbgm, v));
                }
            }
            return BGMap;
        }

        /// <summary>
        /// Fills sectType (section id → card name), sectSize (section id → full record) and
        /// sectName (TDSECT second index → name) for every supported section card. An id already
        /// present is not replaced, so earlier cards take precedence.
        /// </summary>
        public static void CheckSectionType(ISifDataReader model,IDictionary<int,string> sectType,IDictionary<int,double[]> sectSize, IDictionary<int,string> sectName,
            TextWriter logFile)
        {
            // -------------------------------------------------------------------------
            // Check GPIPE
            // -------------------------------------------------------------------------
            long count = model.GetCount("GPIPE");
            // GPIPE and GIORH log a zero count when absent; the later card types log nothing in
            // that case.
            if (count == 0)
                logFile.WriteLine("---NumGpipe =" + 0);
            else
            {
                int numGPIPEi = (int)count;
                logFile.WriteLine("---NumGpipe =" + numGPIPEi);
                // Each card type is read by calling SetFirstTimeReadAll and then ReadAll with the
                // eight-character padded name, while GetCount is given the unpadded name.
                model.SetFirstTimeReadAll("GPIPE   ");
                List<ISifData> list = model.ReadAll("GPIPE   ", numGPIPEi);
                foreach (var data in list)
                {
                    var dataVar = data.Data;
                    int idim = (int)dataVar[0];
                    int irgco = (int)dataVar[1];
                    if (!(sectType.ContainsKey(irgco)))
                    {
                        sectType.Add(irgco, "GPIPE");
                    }
                    double[] v = new double[idim];
                    for (int i = 0; i < idim; i++)
                    {
                        v[i] = dataVar[i];
                    }
                    if (!(sectSize.ContainsKey(irgco)))
                    {
                        sectSize.Add(irgco, v);
                    }
                }
            }
            // -------------------------------------------------------------------------
            // Check GIORH
            // -------------------------------------------------------------------------
            count = model.GetCount("GIORH");
            if (count == 0)
                logFile.WriteLine("---NumGIORH =" + 0);
            else
            {
                int numGIORHi = (int)count;
                logFile.WriteLine("---NumGIORH =" + numGIORHi);
                model.SetFirstTimeReadAll("GIORH   ");
                List<ISifData> list = model.ReadAll("GIORH   ", numGIORHi);
                foreach (var data in list)
                {
                    var dataVar = data.Data;
                    int IDIM = (int)dataVar[0];
                    int IRGCO = (int)dataVar[1];
                    if (!(sectType.ContainsKey(IRGCO)))
                    {
                        sectType.Add(IRGCO, "GIORH");
                    }
                    double[] v = new double[IDIM];
                    for (int i = 0; i < IDIM; i++)
                    {
                        v[i] = dataVar[i];
                    }
                    if(!(sectSize.ContainsKey(IRGCO)))
                    {
                        sectSize.Add(IRGCO, v);
                    }
                }
            }
            // -------------------------------------------------------------------------
            // Check GBOX
            // -------------------------------------------------------------------------
            count = model.GetCount("GBOX");
            if (count > 0)
            {
                int numGBOXi = (int)count;
                logFile.WriteLine("---NumGBOX =" + numGBOXi);
                model.SetFirstTimeReadAll("GBOX    ");
                List<ISifData> list = model.ReadAll("GBOX    ", numGBOXi);
                foreach (var data in list)
                {
                    var dataVar = data.Data;
                    int IDIM = (int)dataVar[0];
                    int IRGCO = (int)dataVar[1];
                    if (!(sectType.ContainsKey(IRGCO)))
                    {
                        sectType.Add(IRGCO, "GBOX");
                    }
                    double[] v = new double[IDIM];
                    for (int i = 0; i < IDIM; i++)
                    {
                        v[i] = dataVar[i];
                    }
                    if (!(sectSize.ContainsKey(IRGCO)))
                    {
                        sectSize.Add(IRGCO, v);
                    }
                }
            }
            // -------------------------------------------------------------------------
            // Check GLSEC
            // -------------------------------------------------------------------------
            count = model.GetCount("GLSEC");
            if (count > 0)
            {
                int numGLSECi = (int)count;
                logFile.WriteLine("---NumGLSEC =" + numGLSECi);
                model.SetFirstTimeReadAll("GLSEC   ");
                List<ISifData> list = model.ReadAll("GLSEC   ", numGLSECi);
                foreach (var data in list)
                {
                    var dataVar = data.Data;
                    int IDIM = (int)dataVar[0];
                    int IRGCO = (int)dataVar[1];
                    if (!(sectType.ContainsKey(IRGCO)))
                    {
                        sectType.Add(IRGCO, "GLSEC");
                    }
                    double[] v = new double[IDIM];
                    for (int i = 0; i < IDIM; i++)
                    {
                        v[i] = dataVar[i];
                    }
                    if (!(sectSize.ContainsKey(IRGCO)))
                    {
                        sectSize.Add(IRGCO, v);
                    }
                }
            }
            // -------------------------------------------------------------------------
            // Check GBARM
            // -------------------------------------------------------------------------
            count = model.GetCount("GBARM");
            if (count > 0)
            {
                int numGBARMi = (int)count;
                logFile.WriteLine("---NumGBARM =" + numGBARMi);
                model.SetFirstTimeReadAll("GBARM   ");
                List<ISifData> list = model.ReadAll("GBARM   ", numGBARMi);
                foreach (var data in list)
                {
                    var dataVar = data.Data;
                    int IDIM = (int)dataVar[0];
                    int IRGCO = (int)dataVar[1];
                    if (!(sectType.ContainsKey(IRGCO)))
                    {
                        sectType.Add(IRGCO, "GBARM");
                    }
                    double[] v = new double[IDIM];
                    for (int i = 0; i < IDIM; i++)
                    {
                        v[i] = dataVar[i];
                    }
                    if (!(sectSize.ContainsKey(IRGCO)))
                    {
                        sectSize.Add(IRGCO, v);
                    }
                }
            }
            // -------------------------------------------------------------------------
            // Check GPGDOW
            // -------------------------------------------------------------------------
            count = model.GetCount("GPGDOW");
            if (count > 0)
            {
                int numGPGDOWi = (int)count;
                logFile.WriteLine("---NumGPGDOW =" + numGPGDOWi);
                model.SetFirstTimeReadAll("GPGDOW  ");
                List<ISifData> list = model.ReadAll("GPGDOW  ", numGPGDOWi);
                foreach (var data in list)
                {
                    var dataVar = data.Data;
                    int IDIM = (int)dataVar[0];
                    int IRGCO = (int)dataVar[1];
                    if (!(sectType.ContainsKey(IRGCO)))
                    {
                        sectType.Add(IRGCO, "GPGDOW");
                    }
                    double[] v = new double[IDIM];
                    for (int i = 0; i < IDIM; i++)
                    {
                        v[i] = dataVar[i];
                    }
                    if (!(sectSize.ContainsKey(IRGCO)))
                    {
                        sectSize.Add(IRGCO, v);
                    }
                }
            }
            // -------------------------------------------------------------------------
            // Check GPGBOX
            // -------------------------------------------------------------------------
            count = model.GetCount("GPGBOX");
            if (count > 0)
            {
                int numGPGBOXi = (int)count;
                logFile.WriteLine("---NumGPGBOX =" + numGPGBOXi);
                model.SetFirstTimeReadAll("GPGBOX  ");
                List<ISifData> list = model.ReadAll("GPGBOX  ", numGPGBOXi);
                foreach (var data in list)
                {
                    var dataVar = data.Data;
                    int IDIM = (int)dataVar[0];
                    int IRGCO = (int)dataVar[1];
                    if (!(sectType.ContainsKey(IRGCO)))
                    {
                        sectType.Add(IRGCO, "GPGBOX");
                    }
                    double[] v = new double[IDIM];
                    for (int i = 0; i < IDIM; i++)
                    {
                        v[i] = dataVar[i];
                    }
                    if (!(sectSize.ContainsKey(IRGCO)))
                    {
                        sectSize.Add(IRGCO, v);
                    }
                }
            }
            // -------------------------------------------------------------------------
            // Check TDSECT
            // -------------------------------------------------------------------------
            int numSections = (int)model.GetCount("TDSECT  ");
            for (int i = 1; i <= numSections; i++)
            {
                // ReadText and ReadData are called with record numbers 1 to the count; a record
                // whose data list is empty adds nothing.
                model.ReadText("TDSECT  ", new long[] { i }, out string name);
                var list = model.ReadData("TDSECT  ", new long[] { i });
                if (list.Count > 0)
                {
                    double[] dataV = list[0].Data;
                    int index1 = (int)dataV[0];
                    // The second index links the name to a section id in sectType and sectSize.
                    int index2 = (int)dataV[1];// Second index of GPIPE
                    // The first name for a given second index wins.
                    if (!(sectName.ContainsKey(index2)))
                    {
                        sectName.Add(index2, name);
                    }
                }
            }
            return;
        }

        public static  IDictionary<int,double[]> GetMiso(List<ISifData> lsMiso)
        {
            // Copies each whole record, length from field 0, keyed by field 1; the first record
            // per key wins.
            IDictionary<int, double[]> misoMap = new Dictionary<int, double[]>();

            foreach (var data in lsMiso)
            {
                var dataVar = data.Data;
                int idim = (int)dataVar[0];
                int imis = (int)dataVar[1];
                double[] v = new double[idim];
                for (int i = 0; i < idim; i++)
                {
                    v[i] = dataVar[i];
                }
                if (!misoMap.ContainsKey(imis))
                {
                    misoMap.Add(imis, v);
                }
            }
            return misoMap;
        }

        public static double[] GetUNITS(List<ISifData> lstUnits)
        {
            // Copies the fields of each card into a five-slot array, so with several cards the
            // last one's values win where they overlap; a card with field 0 above 5 throws
            // IndexOutOfRangeException.
            double[] UNITS = new double[5];
            foreach (var data in lstUnits)
            {
                var dataVar = data.Data;
                int iDim = (int)dataVar[0];
                for (int i = 0; i < iDim; i++)
                {
                    UNITS[i] = dataVar[i];
                }
            }
            return UNITS;
        }


        /// <summary>
        /// Returns the flag list after the three header fields of the first card whose field 1
        /// equals IRDVA, its length from field 2; when none match, six zero flags. GetMLF uses
        /// these flags to route values to columns.
        /// </summary>
        public static int[] GetRDNODES(List<ISifData> listRDNODES, int IRDVA)
        {
            int[] Flags;
            foreach (var data in listRDNODES)
            {
                var dataVar = data.Data;
                int itype = (int)dataVar[1];
                if (IRDVA == itype)
                {
                    int numNodes = (int)dataVar[2];
                    Flags = new int[numNodes];
                    for (int i = 0; i < numNodes; i++)
                    {
                        Flags[i] = (int)dataVar[i + 3];
                    }
                    return Flags;
                }
            }
            Flags = new int[6];
            return Flags;
        }

        public static double[] GetSUMMass(List<ISifData> lstRSUMMass)
        {
            // Takes fields 1..3 into slots 0..2 and fields 4, 11 and 18 into slots 3..5 (stride
            // seven); with several cards the last one wins.
            double[] SUMMass = new double[6];
            foreach (var data in lstRSUMMass)
            {
                var dataVar = data.Data;
                int iDim = (int)dataVar[0];
                for (int i = 0; i < 3; i++)
                {
                    SUMMass[i] = dataVar[1 + i];
                    SUMMass[3 + i] = dataVar[4 + i * 7];
                }
            }
            return SUMMass;
        }

        /// <summary>
        /// Correlation coefficient between two modes from their frequencies and damping ratios: rho
        /// = 2*sqrt(di*dj)*[(fi+fj)^2(di+dj) + (fi^2-fj^2)(di-dj)] / [4(fi-fj)^2 +
        /// (di+dj)^2(fi+fj)^2].
        /// </summary>
        public static double ModalCorrleationRho(double FREQI, double FREQJ, double DAMPI, double DAMPJ)
        {
            double EPSL = 1.0e-8;
            double slope = Math.Abs(FREQI - FREQJ);
            double rho = 0;
            // Frequencies closer than 1e-8 return exactly 1, which also avoids 0/0 when both
            // damping values are zero; with fi=fj=1 and di=dj=0.05 the formula gives 0.04/0.04 = 1
            // as well.
            if (slope > EPSL)
            {
                double ut1 = 4.0 * Math.Pow(FREQI - FREQJ, 2);
                double ut2 = Math.Pow(DAMPI + DAMPJ, 2) * Math.Pow(FREQI + FREQJ, 2);
                double f1 = 2 * Math.Sqrt(DAMPI * DAMPJ);
                double ut5 = (Math.Pow(FREQI + FREQJ, 2)) * (DAMPI + DAMPJ);
                double ut6 = (FREQI * FREQI - FREQJ * FREQJ) * (DAMPI - DAMPJ);
                rho = f1 * (ut5 + ut6) / (ut1 + ut2);
            }
            else
            {
                rho = 1.0;
            }
            return rho;
        }

        public static double DerKiureghianRho(double FREQI, double FREQJ, double DAMPI, double DAMPJ)
        {
            double EPSL = 1.0e-8;
            double slope = Math.Abs(FREQI - FREQJ);
            double dkrho = 0;
            // Uses the frequency ratio r = FREQI/FREQJ, so FREQJ = 0 makes r infinite or NaN.
            double pf = FREQI / FREQJ;
            if (slope > EPSL)
            {
                double ut1 = Math.Pow((1.0 - pf * pf), 2);
                double ut2 = 4.0 * DAMPI * DAMPJ * (1.0 + pf * pf) * pf;
                double ut3 = 4.0 * (DAMPI * DAMPI + DAMPJ * DAMPJ) * pf * pf;
                double f1 = 8.0 * Math.Sqrt(DAMPI * DAMPJ);
                double ut5 = (DAMPI + pf * DAMPJ) * Math.Pow(pf, 1.5);
                // rho = 8*sqrt(di*dj)*(di + r*dj)*r^1.5 / [(1-r^2)^2 + 4*di*dj*r(1+r^2) +
                // 4(di^2+dj^2)r^2]; with r=1 and both damping values 0.05 this gives 0.04/0.04 =
                // 1, matching the equal-frequency shortcut.
                dkrho = f1 * ut5 / (ut1 + ut2 + ut3);
            }
            else
            {
                dkrho = 1.0;
            }
            return dkrho;
        }
        public static void PrintHeader(StreamWriter file)
        {
            // Writes a header with the current local time and the product name and version read
            // from the executing assembly's file version information.
            DateTime currentdate = DateTime.Now; // created
            string dateFormatLog = "yyyy-MMM-dd HH:mm:ss";
            string currentdateStr = currentdate.ToString(dateFormatLog);
            var assembly = Assembly.GetExecutingAssembly();
            var fileVersionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
            var VERSIONSTR = "VERSION: " + fileVersionInfo.ProductVersion;
            var PROGRAMSTR = "PROGRAM: SESAM " + fileVersionInfo.ProductName;
            // WriteLine of the newline character writes it and then a line terminator, leaving
            // blank lines before the header.
            file.WriteLine('\n');
            string strx2 = String.Format("\n {0, -6} {1, 22} {2, 40} {3, 20}", "DATE:", currentdateStr, PROGRAMSTR, VERSIONSTR);
            file.WriteLine(strx2);
        }
        public static void PrintListContent(StreamWriter file, List<int> arraylist)
        {
            // Writes ten ids per line, each preceded by two spaces; continuation lines start with
            // a space, and a blank line follows the list.
            int k = 0;
            for (int i = 0; i < arraylist.Count; i++)
            {
                file.Write("  " + arraylist[i]);
                k++;
                if (k == 10)
                {
                    file.Write("\n ");
                    k = 0;
                }
            }
            file.WriteLine("\n");
        }

        public static int ReadMassMatrix_srs(string filesrs, int NNOD)
        {
            // The dense matrix holds 36*NNOD^2 doubles, so NNOD=1000 needs 36 million entries,
            // about 288 MB, allocated before the try block.
            double[,] stiff = new double[NNOD * 6, NNOD * 6];
            // rows tracks the largest 0-based index seen; the caller receives only the status
            // code, 0 on success and 1 on failure.
            int rows = -1;
            try
            {
                string line;
                using (StreamReader sr = new StreamReader(filesrs))
                {
                    // GetNextLine skips empty lines, so they never count as malformed.
                    while ((line = GetNextLine(sr)) != null)
                    {
                        // Splitting on single spaces and dropping empty pieces tolerates runs of
                        // spaces, while tabs stay inside the tokens.
                        var lst = line.Split(' ')
                            .Where(x => !string.IsNullOrWhiteSpace(x))
                            .ToList();
                        if (lst.Count == 3)
                        {
                            string x0 = lst[0];
                            string x1 = lst[1];
                            string x2 = lst[2];
                            if ((double.TryParse(x0, out double xrow)) && (double.TryParse(x1, out double xcol))
                                && (double.TryParse(x2, out double xneg)))
                            {
                                // Indices are parsed as doubles and truncated after the shift to
                                // 0-based, so "3.0" reads as row 3, index 2.
                                int xrow1= (int)(xrow) - 1;
                                int xcol1= (int)(xcol) - 1;
                                // Entries outside 1..6*NNOD are ignored without a message; a token
                                // that fails to parse only prints a message and reading continues.
                                if (xrow1 >= 0 && xcol1 >= 0 && xrow1 < NNOD*6 && xcol1 < NNOD*6)
                                {
                                    stiff[xrow1, xcol1] = xneg;
                                    if (xrow1 > rows) rows = xrow1;
                                    if (xcol1 > rows) rows = xcol1;
                                }
                            }
                            else
                            {
                                Console.WriteLine(" *** Error - Words parse error");
                            }
                        }
                        else
                        {
                            // A line with other than three tokens stops reading at once with
                            // status 1.
                            Console.WriteLine(" *** Error - srs file line read error! -" + line);
                            return (1);
                        }

                    }
                }
            }
            catch (Exception e)
            {
                // File-open and read errors, including a missing file, are reported on the console
                // and return status 1.
                Console.WriteLine(e.Message);
                return 1;
            }
            return 0;
        }
        public static string GetNextLine(StreamReader srFile)
        {
            // Returns the next non-empty line, or null at the end of the stream; only Length is
            // tested, so whitespace-only lines are returned as they are.
            string line;
            do
                line = srFile.ReadLine();
            while (line != null && line.Length == 0);
            return line;
        }
	}
}
