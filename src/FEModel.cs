/*
 * Loads a finite-element model and its analysis results from a SIF reader into lookup
 * dictionaries, then extracts, looks up and prints beam element end forces. The constructor reads
 * the records it needs in a fixed order and turns most of them into dictionaries through Tools
 * helpers. It keeps the raw RVFORCES, RDPOINTS, BELOAD1 and BNLOAD lists for later per-element
 * queries, and indexes RVFORCES by element and result case. Callers run ExtractBeamEndForces or
 * SetBeamEndForces before GetBeamEndForces or PrintMemberForces, and ExtractALLBeam15Forces before
 * the Beam15Forces getters. Unit codes and labels come from matching the stored unit factors
 * against fixed conversion values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using DNV.Sesam.SifApi;
using DNV.Sesam.SifApi.Core;
using DNV.Sesam.SifApi.IO;

namespace SINReadAndProcessing
{
    /// <summary>
    /// After construction the public dictionaries hold the model. A few stay null when their
    /// records are absent: BNDOFmap, BNTRCOS, ElmtGUNIV, Concept_Id_Name, SCONCEPT, SCONMESH,
    /// IRESLCombMap and IRESCMBMap. ModalLoadFactor and UnitFactors are set to null explicitly in
    /// that case.
    /// </summary>
    public class FEModel
    {
        /// <summary>
        /// Source of all records. GetOneElementEndForces and GetOneElementLineLoads also query it
        /// directly with ReadExt after construction.
        /// </summary>
        ISifDataReader _model;
        private StreamWriter _logFile;

        /// <summary>
        /// Raw record lists kept after construction, so later queries can search them by element
        /// and result case without reading the model again.
        /// </summary>
        private List<ISifData> listRVFORCES;
        private List<ISifData> listRDPOINTS;
        private List<ISifData> listBELOAD1;
        private List<ISifData> listBNLOAD;

        /// <summary>
        /// BeamEndForces is keyed by result case name and filled by ExtractBeamEndForces or
        /// SetBeamEndForces. Beam15Forces is keyed by result case number and filled by
        /// ExtractALLBeam15Forces. Both stay null until those calls run.
        /// </summary>
        private IDictionary<string, ElementForces> BeamEndForces;
        private IDictionary<int, ElementForces> Beam15Forces;

        /// <summary>
        /// Index of RVFORCES records by element number, then result case number. PopulateRVForces
        /// fills it once during construction, and Tools.GetFORCES reads it for each element lookup.
        /// </summary>
        private IDictionary<int, IDictionary<int, ISifData>> rvForcesSortedByElementAndRC = new Dictionary<int, IDictionary<int, ISifData>>();

        public int NumSCONCEPT { get; set; }
        public int NumTDCONSC { get; set; }
        public int NumRVFORCES { get; set; }
        public int NumBNLOAD { get; set; }
        public int NumBELOAD1 { get; set; }
        public int NumSCONMESH { get; set; }
        public int NumRDRESREF { get; set; }
        public int NumTDRESREF { get; set; }
        public int NumRBLODCMB { get; set; }
        public int NumRDRESCMB { get; set; }
        public int NumBSELL { get; set; }
        public int NumTDLOAD { get; set; }

        /// <summary>
        /// True only when BNDOF records were found, which is also the only case in which BNDOFmap
        /// is assigned.
        /// </summary>
        public bool model_BNDOF_exist { get; private set; }
        /// <summary>
        /// Null when the model has no UNITS records. GetForceUnit reads index 3 and GetLengthUnit
        /// reads index 2, so these factors must be set before any unit label or PrintMemberForces
        /// call. They can come from the model or from SetUnitFactor.
        /// </summary>
        public double[] UnitFactors { get; set; }

        /// <summary>
        /// Per element number, an int array. Index 1 is the element type, where 15 selects the
        /// elements handled here, and indices 3 and 4 are the two end node numbers.
        /// GetElementAtNode, GetElementEnd and PrintMemberForces read it this way.
        /// </summary>
        public IDictionary<int, int[]> GELMT { get; set; }
        public IDictionary<int, int[]> ElmtRef { get; set; }
        public IDictionary<int, int> ElmtExtIntMap { get; set; }
        public IDictionary<int, int> ElmtTYAddiMap { get; set; }
        public IDictionary<int, int[]> ElmtAdditional { get; set; }
        public IDictionary<int, double[]> ElmtDIRCOS { get; set; }

        public IDictionary<int, int> NodeMap { get; set; }
        public IDictionary<int, int[]> NodeBNBCD { get; set; }
        public List<int> SupportNodes { get; set; }
        public IDictionary<int, double[]> ECCBook { get; set; }
        public IDictionary<int, double[]> NODEXYZ { get; set; }
        public IDictionary<int, double[]> ElmtGUNIV { get; set; }
        public IDictionary<int, double[]> SECTProp { get; set; }
        public IDictionary<int, string> SECTType { get; set; }
        public IDictionary<int, string> SECTName { get; set; }
        public IDictionary<int, double[]> SECTSize { get; set; }
        public IDictionary<int, double[]> MISODATA { get; set; }
        public IDictionary<int, int[]> BNDOFmap { get; set; }
        public IDictionary<int, double[,]> BNTRCOS { get; set; }

        public IDictionary<string, int> Concept_Name_Id { get; set; }
        public IDictionary<int, string> Concept_Id_Name { get; set; }
        public IDictionary<int, double[]> SCONCEPT { get; set; }
        public IDictionary<int, int[]> SCONMESH { get; set; }
        /// <summary>
        /// Concept id to its element numbers. PrintMemberForces expands a member name into these
        /// elements and prints them in list order.
        /// </summary>
        public IDictionary<int, List<int>> ISCON_ElmtList { get; set; }
        public IDictionary<int, int> Elmt_ISCON_Map { get; set; }
        public IDictionary<int, int> Elmt_ChildISCON_Map { get; set; }
        public IDictionary<int, int> ChildISCON_parent { get; set; }
        public IDictionary<int, int[]> ISCONMemberEnds { get; set; }
        public IDictionary<string, int> SetNameISREF { get; set; }
        public IDictionary<int, double[]> SETMEMB { get; set; }
        public IDictionary<string, int> JointNodeMap { get; set; }
        public IDictionary<int, List<int>> Beams_at_Node { get; set; }
        public double[,] ModalLoadFactor { get; set; }
        public IDictionary<int, int> ModeIresMap { get; set; }
        public IDictionary<int, double> EigenFrqTable { get; set; }
        public double[] Coord_MassCenter { get; set; }
        public double[] MassSum_XYZ { get; set; }
        public IDictionary<int, double[]> RDRESREF { get; set; }
        public IDictionary<int, int> LCNumberIRESMap { get; set; }
        public IDictionary<int, double> IresTimeMap { get; set; }
        public IDictionary<string, int> LCNameIRESMap { get; set; }
        public IDictionary<string, int> LCNameTDLOAD { get; set; }
        public IDictionary<int, double[]> IRESLCombMap { get; set; }
        public IDictionary<int, double[]> IRESCMBMap { get; set; }
        public IDictionary<string, int> LCombNameIRES { get; set; }
        public IDictionary<int, double[]> BSELL { get; set; }

        /// <summary>
        /// All record reading and conversion happens here, so the object is fully populated once
        /// construction returns. Only the beam end force tables are built later, on request.
        /// </summary>
        public FEModel(ISifDataReader model)
        {
            this._model = model;
            ExtractSinData_FillProperties();
        }

        //extract model data
        private void ExtractSinData_FillProperties()
        {
            // Record type names are passed padded with spaces to eight characters, as in "UNITS
            // ".
            var numUNIT = (int)_model.GetCount("UNITS   ");
            List<ISifData> listUNIT;

            //UnitFactors
            if (numUNIT == 0)
            {
                UnitFactors = null;
            }
            else
            {
                _model.SetFirstTimeReadAll("UNITS   ");
                listUNIT = _model.ReadAll("UNITS   ", numUNIT);
                UnitFactors = Tools.GetUNITS(listUNIT);
            }


            int NumGELMT;
            List<ISifData> listGELMT;

            // GELMNT1
            NumGELMT = (int)_model.GetCount("GELMNT1");
            _model.SetFirstTimeReadAll("GELMNT1 ");
            listGELMT = _model.ReadAll("GELMNT1 ", NumGELMT);
            // GELMT and the two element maps all come from the same GELMNT1 list.
            // GetElementAtNode, the concept member ends and every force extraction depend on GELMT
            // being set at this point.
            GELMT = Tools.GetELement(listGELMT);
            ElmtExtIntMap = Tools.GetELmtExtIntMap(listGELMT);
            ElmtTYAddiMap = Tools.GetELmtTYAdditional(listGELMT);

            int NumGELREF;
            List<ISifData> listGELREF;

            // ELMREF
            NumGELREF = (int)_model.GetCount("GELREF1");
            _model.SetFirstTimeReadAll("GELREF1 ");
            listGELREF = _model.ReadAll("GELREF1 ", NumGELREF);
            ElmtRef = Tools.GetELmtRef(listGELREF);


            int NumGECCEN;
            List<ISifData> listGECCEN;

            // GECCEN
            NumGECCEN = (int)_model.GetCount("GECCEN");
            _model.SetFirstTimeReadAll("GECCEN  ");
            listGECCEN = _model.ReadAll("GECCEN  ", NumGECCEN);
            ECCBook = Tools.GetGECCEN(listGECCEN);

            int NumGNODE;
            List<ISifData> listGNODE;

            // GNODE
            NumGNODE = (int)_model.GetCount("GNODE");
            _model.SetFirstTimeReadAll("GNODE   ");
            listGNODE = _model.ReadAll("GNODE   ", NumGNODE);
            // The values of NodeMap are the node numbers that later become the keys of
            // Beams_at_Node.
            NodeMap = Tools.GetNodeMap(listGNODE);

            int NumGCOORD;
            List<ISifData> listGCOORD;

            // GCOORD
            NumGCOORD = (int)_model.GetCount("GCOORD");
            _model.SetFirstTimeReadAll("GCOORD  ");
            listGCOORD = _model.ReadAll("GCOORD  ", NumGCOORD);
            NODEXYZ = Tools.GetNodeCoord(listGCOORD);

            int NumTDNODE;
            List<ISifData> listTDNODE;

            NumTDNODE = (int)_model.GetCount("TDNODE  ");
            _model.SetFirstTimeReadAll("TDNODE  ");
            listTDNODE = _model.ReadAll("TDNODE  ", NumTDNODE);
            // Joint name to node number, taken from the TDNODE text records. FindJointName
            // searches it by value.
            JointNodeMap = Tools.GetSIFText(listTDNODE);


            int NumBNBCD;
            List<ISifData> listBNBCD;

            NumBNBCD = (int)_model.GetCount("BNBCD   ");
            _model.SetFirstTimeReadAll("BNBCD   ");
            listBNBCD = _model.ReadAll("BNBCD   ", NumBNBCD);
            // NodeBNBCD must exist before GetSupportNodes runs further down.
            NodeBNBCD = Tools.GetBNBCD(listBNBCD);

            // The flag is reset before the conditional read, so it stays false whenever no BNDOF
            // records exist.
            model_BNDOF_exist = false;

            int NumBNDOF;
            List<ISifData> listBNDOF;

            NumBNDOF = (int)_model.GetCount("BNDOF   ");
            if (NumBNDOF > 0)
            {
                listBNDOF = _model.ReadAll("BNDOF   ", NumBNDOF);
                BNDOFmap = Tools.GetBNDOF(listBNDOF);
                model_BNDOF_exist = true;
            }

            int NumBNTRCOS;
            List<ISifData> listBNTRCOS;

            NumBNTRCOS = (int)_model.GetCount("BNTRCOS ");
            if (NumBNTRCOS > 0)
            {
                listBNTRCOS = _model.ReadAll("BNTRCOS ", NumBNTRCOS);
                BNTRCOS = Tools.GetBNTRCOS(listBNTRCOS);
            }

            int NumGUNIVEC;
            List<ISifData> listGUNIVEC;

            // GVUNIVEC
            _model.SetFirstTimeReadAll("GUNIVEC ");
            // The count is checked first, so when there are no GUNIVEC records ElmtGUNIV stays
            // unassigned.
            NumGUNIVEC = (int)_model.GetCount("GUNIVEC ");
            if (NumGUNIVEC > 0)
            {
                listGUNIVEC = _model.ReadAll("GUNIVEC ", NumGUNIVEC);
                ElmtGUNIV = Tools.GetGUNIVEC(listGUNIVEC);
            }

            // This must come after GELMNT1, GNODE and BNBCD are read. Beams_at_Node needs GELMT
            // and NodeMap, and GetSupportNodes walks NodeBNBCD.
            Beams_at_Node = GetElementAtNode();
            GetSupportNodes();


            int NumRDPOINTS;
            IDictionary<int, double[]> GroupDIRCOS;
            IDictionary<int, int[]> AddRes;

            // RDPOINTS
            _model.SetFirstTimeReadAll("RDPOINTS");
            NumRDPOINTS = (int)_model.GetCount("RDPOINTS");
            // listRDPOINTS is also kept for later use, because both per-element force readers look
            // up each element's result points in it.
            listRDPOINTS = _model.ReadAll("RDPOINTS", NumRDPOINTS);

            Tools.GetElmtDIRCOS(listRDPOINTS, out AddRes, out GroupDIRCOS);
            ElmtAdditional = AddRes;
            ElmtDIRCOS = GroupDIRCOS;


            int NumGBEAMG;
            List<ISifData> listGBEAMG;

            NumGBEAMG = (int)_model.GetCount("GBEAMG  ");
            _model.SetFirstTimeReadAll("GBEAMG  ");
            listGBEAMG = _model.ReadAll("GBEAMG  ", NumGBEAMG);
            SECTProp = Tools.GetGBEAMG(listGBEAMG);
            SECTType = new Dictionary<int, string>();
            SECTName = new Dictionary<int, string>();
            SECTSize = new Dictionary<int, double[]>();
            // CheckSectionType fills the three new section dictionaries from the reader itself and
            // writes messages to Console.Out. GetSAFAC later reads SECTType and SECTSize.
            Tools.CheckSectionType(_model, SECTType, SECTSize, SECTName, Console.Out);


            int NumMISOSEL;
            List<ISifData> listMISOSEL;

            NumMISOSEL = (int)_model.GetCount("MISOSEL ");
            _model.SetFirstTimeReadAll("MISOSEL ");
            listMISOSEL = _model.ReadAll("MISOSEL ", NumMISOSEL);
            MISODATA = Tools.GetMiso(listMISOSEL);

            List<ISifData> listTDSCONC;
            NumTDCONSC = (int)_model.GetCount("TDSCONC ");
            _model.SetFirstTimeReadAll("TDSCONC ");
            listTDSCONC = _model.ReadAll("TDSCONC ", NumTDCONSC);
            // Concept_Id_Name stays null when there are no TDSCONC records. Concept_Name_Id starts
            // empty so that PrintMemberForces finds no member instead of failing.
            Concept_Name_Id = new Dictionary<string, int>();
            if (NumTDCONSC > 0)
            {
                IDictionary<string, int> ConceptNameIDMap;
                IDictionary<int, string> ConceptIDNameMap;

                // The helper returns both directions of the concept name mapping.
                // PrintMemberForces looks members up by upper-cased name in Concept_Name_Id.
                Tools.GetConceptName(_model, listTDSCONC, out ConceptNameIDMap, out ConceptIDNameMap);
                Concept_Name_Id = ConceptNameIDMap;
                Concept_Id_Name = ConceptIDNameMap;
            }

            List<ISifData> listSCONCEPT;
            List<ISifData> listSCONMESH;
            IDictionary<int, int> GChildParent;

            _model.SetFirstTimeReadAll("SCONCEPT");
            NumSCONCEPT = (int)_model.GetCount("SCONCEPT");
            listSCONCEPT = _model.ReadAll("SCONCEPT", NumSCONCEPT);

            _model.SetFirstTimeReadAll("SCONMESH");
            NumSCONMESH = (int)_model.GetCount("SCONMESH");
            listSCONMESH = _model.ReadAll("SCONMESH", NumSCONMESH);

            // ISCON_ElmtList is built only when both SCONCEPT and SCONMESH records exist. If
            // either is missing it stays empty.
            ISCON_ElmtList = new Dictionary<int, List<int>>();
            if (NumSCONCEPT > 0 && NumSCONMESH > 0)
            {
                SCONCEPT = Tools.GetSCONC(listSCONCEPT);
                SCONMESH = Tools.GetSCONMESH(listSCONMESH);
                ISCON_ElmtList = Tools.GetISCON_ElmtList_Map(SCONCEPT, SCONMESH, out GChildParent);
                ChildISCON_parent = GChildParent;
                Elmt_ISCON_Map = Tools.GetElement_ISCON_Map(SCONCEPT, SCONMESH);
                Elmt_ChildISCON_Map = Tools.GetElement_ChildISCON_Map(SCONCEPT, SCONMESH);
                // Holds one entry per concept: the end node pair found by GetEndsofConceptBeam.
                // The flip output of that call is not stored.
                ISCONMemberEnds = new Dictionary<int, int[]>();
                foreach (var concept in ISCON_ElmtList)
                {
                    int[] ends;
                    bool flip;
                    // GELMT must already be filled here, because the concept ends are resolved
                    // through element node numbers.
                    Tools.GetEndsofConceptBeam(concept.Key, SCONCEPT, SCONMESH, GELMT, out ends, out flip);
                    ISCONMemberEnds.Add(concept.Key, ends);
                }
            }


            List<ISifData> listTDSETNAM;
            List<ISifData> listGSETMEMB;
            int NumTDSETNAM;
            int NumGSETMEMB;

            NumTDSETNAM = (int)_model.GetCount("TDSETNAM");
            _model.SetFirstTimeReadAll("TDSETNAM");
            listTDSETNAM = _model.ReadAll("TDSETNAM", NumTDSETNAM);
            // Set name to reference number from the TDSETNAM text records. SETMEMB below holds the
            // matching GSETMEMB data.
            SetNameISREF = Tools.GetSETName(listTDSETNAM);

            NumGSETMEMB = (int)_model.GetCount("GSETMEMB");
            _model.SetFirstTimeReadAll("GSETMEMB");
            listGSETMEMB = _model.ReadAll("GSETMEMB", NumGSETMEMB);
            SETMEMB = Tools.GetSIFdata(listGSETMEMB);

            List<ISifData> listTDRESREF;
            List<ISifData> listRDRESREF;

            _model.SetFirstTimeReadAll("TDRESREF");
            NumTDRESREF = (int)_model.GetCount("TDRESREF");
            listTDRESREF = _model.ReadAll("TDRESREF", NumTDRESREF);
            // Starts empty so lookups work even when there are no TDRESREF records.
            LCNameIRESMap = new Dictionary<string, int>();
            if (NumTDRESREF > 0)
            {
                LCNameIRESMap = Tools.GetLCNAMEIres(listTDRESREF);
            }

            NumRDRESREF = (int)_model.GetCount("RDRESREF");
            _model.SetFirstTimeReadAll("RDRESREF");
            listRDRESREF = _model.ReadAll("RDRESREF", NumRDRESREF);
            // RDRESREF is read before the result case helpers below, because they all scan
            // listRDRESREF or this dictionary.
            RDRESREF = Tools.GetRDRESREF2(listRDRESREF);

            List<ISifData> listTDLOAD;
            NumTDLOAD = (int)_model.GetCount("TDLOAD  ");
            _model.SetFirstTimeReadAll("TDLOAD  ");
            listTDLOAD = _model.ReadAll("TDLOAD  ", NumTDLOAD);
            // Like LCNameIRESMap, this starts empty, so lookups work even when there are no TDLOAD
            // records.
            LCNameTDLOAD = new Dictionary<string, int>();
            if (NumTDLOAD > 0)
            {
                LCNameTDLOAD = Tools.GetLCNAMETDLOAD(listTDLOAD);
            }

            List<ISifData> listBSELL;
            NumBSELL = (int)_model.GetCount("BSELL   ");
            _model.SetFirstTimeReadAll("BSELL   ");
            listBSELL = _model.ReadAll("BSELL   ", NumBSELL);
            BSELL = Tools.GetBSELL(listBSELL);

            // All of these maps come from the RDRESREF records. LCombNameIRES also needs
            // LCNameIRESMap, so it must follow the TDRESREF block.
            EigenFrqTable = Tools.GetEigenFreq(listRDRESREF);
            ModeIresMap = Tools.GetModeIres(listRDRESREF);
            LCNumberIRESMap = Tools.GetLCNumberIres(listRDRESREF);
            LCombNameIRES = Tools.GetLCombNameIres(LCNameIRESMap, RDRESREF);
            IresTimeMap = Tools.GetDynamicIresTime(listRDRESREF);

            //MLF
            List<ISifData> listRDMLFACT = null;
            List<ISifData> listRDNODRES = null;
            _model.SetFirstTimeReadAll("RDMLFACT");
            var numRDMLFACT = (int)_model.GetCount("RDMLFACT");
            // RDNODRES records are read only when modal load factors exist; otherwise
            // ModalLoadFactor is null.
            if (numRDMLFACT > 0)
            {
                listRDMLFACT = _model.ReadAll("RDMLFACT", numRDMLFACT);

                _model.SetFirstTimeReadAll("RDNODRES");
                var numRDNODRES = (int)_model.GetCount("RDNODRES");
                listRDNODRES = _model.ReadAll("RDNODRES", numRDNODRES);

                ModalLoadFactor = Tools.GetMLF(listRDMLFACT, listRDNODRES);
            }
            else
            {
                ModalLoadFactor = null;
            }

            // Mass center and sum
            var numRSUMMASS = (int)_model.GetCount("RSUMMASS");
            // Zero vectors are kept when no RSUMMASS record exists, so callers always get
            // three-element arrays.
            Coord_MassCenter = new double[3] { 0, 0, 0 };
            MassSum_XYZ = new double[3] { 0, 0, 0 };

            if (numRSUMMASS > 0)
            {
                _model.SetFirstTimeReadAll("RSUMMASS");
                var listRSUMMASS = _model.ReadAll("RSUMMASS", numRSUMMASS);
                double[] massdata;
                massdata = Tools.GetSUMMass(listRSUMMASS);
                // Elements 0 to 2 of the mass data go to Coord_MassCenter and elements 3 to 5 go
                // to MassSum_XYZ. For example, {1, 2, 3, 10, 10, 10} gives a center of (1, 2, 3)
                // and sums of (10, 10, 10).
                for (int i = 0; i < 3; i++) //data order in Mass
                {
                    Coord_MassCenter[i] = massdata[i];
                    MassSum_XYZ[i] = massdata[3 + i];
                }
            }

            //Get Load combinations from results
            List<ISifData> listRBlodCMB;
            _model.SetFirstTimeReadAll("RBLODCMB");
            NumRBLODCMB = (int)_model.GetCount("RBLODCMB");
            listRBlodCMB = _model.ReadAll("RBLODCMB", NumRBLODCMB);
            // IRESLCombMap and IRESCMBMap are assigned only when their records exist, so either
            // can be null.
            if (NumRBLODCMB > 0)
            {
                IRESLCombMap = Tools.GetLoadCombinations(listRBlodCMB);
            }

            List<ISifData> listRDRESCMB;
            _model.SetFirstTimeReadAll("RDRESCMB");
            NumRDRESCMB = (int)_model.GetCount("RDRESCMB");
            listRDRESCMB = _model.ReadAll("RDRESCMB", NumRDRESCMB);
            if (NumRDRESCMB > 0)
            {
                IRESCMBMap = Tools.GetRDRESCMB(listRDRESCMB);
            }

            var numRVFORCES = (int)_model.GetCount("RVFORCES");
            NumRVFORCES = numRVFORCES;
            _model.SetFirstTimeReadAll("RVFORCES");
            listRVFORCES = _model.ReadAll("RVFORCES", numRVFORCES);

            // Indexes listRVFORCES by element and result case. It must run after the list is read,
            // and only once, because a repeated pair makes Dictionary.Add throw.
            PopulateRVForces();

            _model.SetFirstTimeReadAll("BELOAD1 ");
            NumBELOAD1 = (int)_model.GetCount("BELOAD1 ");
            // Load records go through SegmReadAll, which reads large record sets in chunks of
            // 10000. The count is stored separately for callers.
            listBELOAD1 = SegmReadAll("BELOAD1 ");

            _model.SetFirstTimeReadAll("BNLOAD  ");
            NumBNLOAD = (int)_model.GetCount("BNLOAD  ");
            listBNLOAD = SegmReadAll("BNLOAD  ");
        }


        public void SetLogFile(StreamWriter FileDebug)
        {
            _logFile = FileDebug;
        }


        /// <summary>
        /// Translate all the lintot forces and other element related data
        /// to something understandable
        /// </summary>
        public void ExtractBeamEndForces()
        {
            // Each call replaces any previous BeamEndForces. Named cases are used when TDRESREF
            // names exist. Otherwise every result case number in LCNumberIRESMap gets a generated
            // name, for example 3 becomes RES_3.
            BeamEndForces = new Dictionary<string, ElementForces>();
            if (LCNameIRESMap.Count > 0)
            {
                foreach (var ri in LCNameIRESMap)
                {
                    var resultcaseName = ri.Key;
                    var IRESIndex = ri.Value;
                    // Names that are also load combination names are skipped, so this branch only
                    // stores forces for basic result cases.
                    if (LCombNameIRES.ContainsKey(resultcaseName))
                    {
                        continue;
                    }
                    // Each case triggers a full pass over GELMT through
                    // GetALLElementForcesofResultcase. The cost therefore grows with cases times
                    // elements.
                    var TMPAllBeamEndForces = GetALLElementForcesofResultcase(IRESIndex);
                    var resultforces = new ElementForces(resultcaseName, TMPAllBeamEndForces);
                    // A name that has already been added keeps its first entry.
                    if (!BeamEndForces.ContainsKey(resultcaseName))
                    {
                        BeamEndForces.Add(resultcaseName, resultforces);
                    }

                }
            }

            //dynamic case
            else
            {
                // Here the keys of LCNumberIRESMap only build the display name, and the values are
                // the result case numbers passed on for force lookup.
                foreach (var LCNameIRES in LCNumberIRESMap)
                {
                    var MIRES = LCNameIRES.Key;
                    var IRESIndex = LCNameIRES.Value;
                    var TMPAllBeamEndForces = GetALLElementForcesofResultcase(IRESIndex);
                    var resultcaseName = "RES_" + MIRES.ToString();

                    var resultforces = new ElementForces(resultcaseName, TMPAllBeamEndForces);
                    if (!BeamEndForces.ContainsKey(resultcaseName))
                    {
                        BeamEndForces.Add(resultcaseName, resultforces);
                    }
                }
            }
        }

        public void SetBeamEndForces(IDictionary<string, ElementForces> Forces)
        {
            // Stores the caller's dictionary as is, replacing whatever ExtractBeamEndForces built.
            // PrintMemberForces then reads from it.
            BeamEndForces = Forces;
        }

        public IDictionary<string, ElementForces> GetBeamEndForces()
        {
            return BeamEndForces;
        }


        public void ExtractALLBeam15Forces()
        {
            // For every result case in RDRESREF, each type 15 element first gets a zero 6x3 array.
            // Tools.GetElementForces_ALL then receives the whole dictionary by ref, together with
            // listRVFORCES, to fill in the values.
            Beam15Forces = new Dictionary<int, ElementForces>();

            foreach (var ri in RDRESREF)
            {
                int MIRES = ri.Key;
                string resultcaseName = "RES_" + MIRES.ToString();

                var MELForces = new Dictionary<int, double[,]>();

                foreach (var GE in this.GELMT)
                {
                    var ielno = GE.Key;
                    var info = GE.Value;
                    var ityGP = info[0];
                    var ityEL = info[1];

                    // Only type 15 elements get a slot. The same filter is used in
                    // GetALLElementForcesofResultcase and GetElementAtNode.
                    if (ityEL != 15) continue;

                    //6*3
                    //6 worksets
                    double[,] dd = new double[6, 3];

                    MELForces.Add(ielno, dd);
                }

                var resultforces = new ElementForces(resultcaseName, MELForces);
                // The case number is stored on the object as well as used as the dictionary key.
                resultforces.IRES = MIRES;

                if (!Beam15Forces.ContainsKey(MIRES))
                {
                    Beam15Forces.Add(MIRES, resultforces);
                }
            }

            Tools.GetElementForces_ALL(listRVFORCES, ref Beam15Forces);
        }

        public double[,] GetOneElmtForcesFromBeam15Forces(int ires, int ielno)
        {
            // Returns this zero 6x3 array when the case is unknown. If the case exists but the
            // element does not, TryGetValue sets forces to null and null is returned.
            // ExtractALLBeam15Forces must have run first.
            double[,] forces = new double[6, 3];

            ElementForces elemForce;
            if (Beam15Forces.TryGetValue(ires, out elemForce))
            {
                var allelem = elemForce.EndForces;
                allelem.TryGetValue(ielno, out forces);
            }
            return forces;
        }

        public ElementForces GetElementForcesFromBeam15Forces(int ires)
        {
            ElementForces elemForce;
            if (Beam15Forces.TryGetValue(ires, out elemForce))
            {
                // Null is returned when the result case number has no entry.
                return elemForce;
            }
            return null;
        }

        public double[,] GetIELNOEndForcesFromlistRVFORCES(int IELNO, int IRES)
        {
            // Builds a 6x3 array for one element and case. Columns 0, 1 and 2 hold result points
            // 1, 2 and 3 from Tools.GetFORCES, and the rows hold six components per point. For
            // example, LL[4, 2] is component 4 of point 3.
            Dictionary<int, double[]> rdpoints = new Dictionary<int, double[]>();
            int nip = 0;

            // rdpoints receives this element's result points from RDPOINTS. Their count tells
            // GetFORCES how many point vectors to take from the indexed record.
            Tools.GetRDPOINTSdata(listRDPOINTS, IELNO, rdpoints, out nip);
            int numofElmtsegm = rdpoints.Count;

            int retval = 0;
            int pointer = nip;

            // An element with no RDPOINTS entry has no result points, and one with no RVFORCES
            // record for IRES has no forces, so null is returned for both.
            // GetALLElementForcesofResultcase then skips that element.
            if (numofElmtsegm == 0) return null;

            var Points = Tools.GetFORCES(rvForcesSortedByElementAndRC, IRES, IELNO, retval, numofElmtsegm, out pointer);
            // A negative pointer from GetFORCES marks that no record exists for this element and
            // case.
            if (pointer < 0) return null;

            double[] end1;
            // Points 1, 2 and 3 are taken as end 1, midpoint and end 2.
            Points.TryGetValue(1, out end1);
            double[] midpoint;
            Points.TryGetValue(2, out midpoint);
            double[] end2;
            Points.TryGetValue(3, out end2);

            if (retval == 0)
            {
                double[,] LL = new double[6, 3];
                for (int i = 0; i < 6; i++)
                {
                    LL[i, 0] = end1[i];
                    LL[i, 1] = midpoint[i];
                    LL[i, 2] = end2[i];
                }
                return LL;
            }
            else
            {
                double[,] LL = new double[12, 3];
                for (int i = 0; i < 12; i++)
                {
                    LL[i, 0] = end1[i];
                    LL[i, 1] = midpoint[i];
                    LL[i, 2] = end2[i];
                }
                return LL;
            }
        }

        /// <summary>
        /// Get the lineloads in the list of lists, where the sublist are on the format [typeofload, 8 points along beam of force, start and stop]
        /// </summary>
        public List<double[]> GetIELNOLineLoadFromlistBELOAD1(int IELNO, int IRES)
        {
            // Searches the BELOAD1 records kept at construction instead of reading the model
            // again.
            var res = Tools.GetLLOADSofElmt(listBELOAD1, IELNO, IRES);
            return res;

        }

        //直接读取
        public double[,] GetOneElementEndForces(int IELNO, int IRES)
        {
            // Reads the element's RVFORCES record straight from the reader with ReadExt instead of
            // using the prebuilt index. The result has the same 6x3 layout as
            // GetIELNOEndForcesFromlistRVFORCES.
            var value1 = _model.ReadExt("RVFORCES", IRES, IELNO);

            Dictionary<int, double[]> rdpoints = new Dictionary<int, double[]>();
            int nip = 0;
            Tools.GetRDPOINTSdata(listRDPOINTS, IELNO, rdpoints, out nip);
            // The number of RDPOINTS points decides how many vectors are taken from the raw
            // record.
            int numofElmtsegm = rdpoints.Count;

            int retval = 0;
            int pointer = nip;
            IDictionary<int, double[]> Points = new Dictionary<int, double[]>();
            // Point vectors start at offset 6 and follow each other, six values apiece. With three
            // points they occupy indices 6 to 11, 12 to 17 and 18 to 23.
            int pointer1 = 6;

            for (int i = 1; i <= numofElmtsegm; i++)
            {
                if (retval == 0)
                {
                    double[] doublevaluestemp = new double[6];

                    for (int j = 0; j < 6; j++)
                    {
                        doublevaluestemp[j] = value1[pointer1 + j];
                    }
                    if (!Points.ContainsKey(i))
                        Points.Add(i, doublevaluestemp);
                    pointer1 = pointer1 + 6;
                }
                else
                {
                    double[] doublevaluestemp = new double[12];

                    for (int j = 0; j < 12; j++)
                    {
                        doublevaluestemp[j] = value1[pointer1 + j];
                    }
                    if (!Points.ContainsKey(i))
                        Points.Add(i, doublevaluestemp);
                    pointer1 = pointer1 + 12;
                }
            }

            double[] end1;
            Points.TryGetValue(1, out end1);
            double[] midpoint;
            Points.TryGetValue(2, out midpoint);
            double[] end2;
            Points.TryGetValue(3, out end2);

            if (retval == 0)
            {
                double[,] LL = new double[6, 3];
                for (int i = 0; i < 6; i++)
                {
                    LL[i, 0] = end1[i];
                    LL[i, 1] = midpoint[i];
                    LL[i, 2] = end2[i];
                }
                return LL;
            }
            else
            {
                double[,] LL = new double[12, 3];
                for (int i = 0; i < 12; i++)
                {
                    LL[i, 0] = end1[i];
                    LL[i, 1] = midpoint[i];
                    LL[i, 2] = end2[i];
                }
                return LL;
            }
        }

        public List<double[]> GetOneElementLineLoads(int IELNO, int IRES)
        {
            // Splits the raw BELOAD1 data for one element and case into one array per load. An
            // empty read returns an empty list.
            var LLOADS = new List<double[]>();


            var value1 = _model.ReadExt("BELOAD1 ", IRES, IELNO);
            var valuelen = value1.Length;

            if (valuelen > 0)
            {
                // value1[0] is the number of loads. Each load block starts with its own length,
                // and that length value is copied into the block. For example, [2, 3, a, b, 4, c,
                // d, e] yields [3, a, b] and [4, c, d, e].
                var numbeloadsOfElmt = (int)value1[0];
                int pointer1 = 0;
                for (int i = 0; i < numbeloadsOfElmt; i++)
                {
                    var valuesize = (int)value1[1 + pointer1];
                    double[] beloaddata = new double[valuesize];
                    for (int j = 0; j < valuesize; j++)
                    {
                        beloaddata[j] = value1[j + 1 + pointer1];
                    }
                    // Moving on by the block length lands on the next block's length value,
                    // because each block's copy started at its own length.
                    pointer1 = pointer1 + valuesize;
                    LLOADS.Add(beloaddata);
                }
            }
            return LLOADS;
        }


        /// <summary>
        /// Read the end forces of all beam elements for one result case
        /// </summary>
        public IDictionary<int, double[,]> GetALLElementForcesofResultcase(int IRES)
        {
            // For each type 15 element with forces in this case, returns a 6x3 copy of its end
            // forces. Elements with no result points or no record are left out.
            var RVFORCES = new Dictionary<int, double[,]>();

            foreach (var ge in GELMT)
            {
                var IELNO = ge.Key;
                var info = ge.Value;
                var ityGP = info[0];
                var ityEL = info[1];

                if (ityEL != 15) continue;

                var valuesoflintot = GetIELNOEndForcesFromlistRVFORCES(IELNO, IRES);
                // A null result means the element has no RDPOINTS entry or no RVFORCES record for
                // this case, so it is skipped rather than stored.
                if (valuesoflintot == null) continue;

                //6*3
                double[,] dd = new double[6, 3];
                //6 worksets
                for (int i = 0; i < 6; i++)
                {
                    dd[i, 0] = valuesoflintot[i, 0];
                    dd[i, 1] = valuesoflintot[i, 1];
                    dd[i, 2] = valuesoflintot[i, 2];
                }
                if (!RVFORCES.ContainsKey(IELNO))
                {
                    RVFORCES.Add(IELNO, dd);
                }
            }

            return RVFORCES;
        }



        private List<ISifData> SegmReadAll(string dataTypeName)
        {
            // Reads all records of one type, in chunks of 10000 when there are more than that. For
            // example, 25000 records mean two full reads and then one read of 5000. Exactly 10000
            // records take the single-read branch.
            var resList = new List<ISifData>();
            var countall = _model.GetCount(dataTypeName);

            if (countall > 10000)
            {
                _model.SetFirstTimeReadAll(dataTypeName);
                var segs = countall / 10000;
                var rem = countall % 10000;
                for (int i = 0; i < segs; i++)
                {
                    var readlist = _model.ReadAll(dataTypeName, 10000);
                    // The first chunk's list becomes the result itself, and later chunks are
                    // appended to it.
                    if (i == 0) resList = readlist;
                    else
                    {
                        for (int j = 0; j < 10000; j++)
                        {
                            var tmplsited = readlist[j];
                            resList.Add(tmplsited);
                        }
                    }
                }
                if (rem > 0)
                {
                    var LLOADLIST2 = _model.ReadAll(dataTypeName, Convert.ToInt32(rem));
                    for (int j = 0; j < LLOADLIST2.Count; j++)
                    {
                        var tmplsited = LLOADLIST2[j];
                        resList.Add(tmplsited);
                    }
                }
            }
            else
            {
                _model.SetFirstTimeReadAll(dataTypeName);
                resList = _model.ReadAll(dataTypeName, Convert.ToInt32(countall));
            }

            return resList;
        }

        public List<double[]> GetNodalLoadsatNode(int nodeid, int IRES)
        {
            // Searches the BNLOAD list kept at construction for the given node and case.
            var NLOADSAtNode = Tools.GetNodalLoadatNode(listBNLOAD, nodeid, IRES);
            return NLOADSAtNode;
        }

        public void PrintMemberForces(List<string> MemberSelected, List<string> LoadcaseSelected, bool UseMidpoint, StreamWriter lisFile)
        {
            // Writes one table per selected result case. Each member name is upper-cased and
            // mapped through Concept_Name_Id and ISCON_ElmtList to its elements. Every element
            // with forces prints rows for its first node, optionally its midpoint, and its second
            // node, using rows 0 to 5 of its force array. BeamEndForces and UnitFactors must be
            // set first.
            Tools.PrintHeader(lisFile);

            // maxln and j control header repeats. j grows by 2 for each printed element, and once
            // it passes 500 the header is written again at the start of the next member.
            var maxln = 500;

            var j = 0;

            var forceUnit = GetForceUnit();
            var lengthUnit = GetLengthUnit();
            var forceUnitLabel = "(" + ForceUnitLabel[forceUnit] + ")";
            var lengthUnitLabel = "(" + LengthUnitLabel[lengthUnit] + ")";
            // Moment columns combine both labels, so kN forces with metres give "(kN*m)".
            var unitLabel3 = "(" + ForceUnitLabel[forceUnit] + "*" + LengthUnitLabel[lengthUnit] + ")"; //for xMoment only

            foreach (var resultCase in LoadcaseSelected)
            {
                lisFile.WriteLine("\n\n{0, 50}\n", "MEMBER  FORCE");

                var theheader = string.Format("\n{0, 8} {1, 8} {2, 8} {3, 15} {4, 15} {5, 15} {6, 15} {7, 15} {8, 15}\n",
                    "Member", "LC", "JT/Node", "FX" + forceUnitLabel, "FY" + forceUnitLabel, "FZ" + forceUnitLabel,
                    "MX" + unitLabel3, "MY" + unitLabel3, "MZ" + unitLabel3);
                lisFile.WriteLine(theheader);

                ElementForces elementForces;
                if (BeamEndForces.TryGetValue(resultCase, out elementForces))
                {
                    foreach (var mem in MemberSelected)
                    {
                        int conceptId;
                        List<int> elementList;
                        // Both lookups must succeed; otherwise a "do not exists" line is written
                        // for the member.
                        if (Concept_Name_Id.TryGetValue(mem.ToUpper(), out conceptId) &&
                        ISCON_ElmtList.TryGetValue(conceptId, out elementList))
                        {
                            if (j > maxln)
                            {
                                lisFile.WriteLine(theheader);
                                j = 0; //reset this counter
                            }

                            bool firstelem = true;
                            foreach (var ielno in elementList)
                            {
                                double[,] values;
                                if (elementForces.EndForces.TryGetValue(ielno, out values))
                                {
                                    int[] elinfo;
                                    if (GELMT.TryGetValue(ielno, out elinfo))
                                    {
                                        var Node1 = elinfo[3];
                                        var Node2 = elinfo[4];

                                        var nodeName1 = FindJointName(Node1);
                                        var nodeName2 = FindJointName(Node2);

                                        // Falls back to the node number when no TDNODE name maps
                                        // to the node.
                                        if (nodeName1.Length == 0) nodeName1 = Node1.ToString();
                                        if (nodeName2.Length == 0) nodeName2 = Node2.ToString();


                                        // Only a member's first element shows the member and case
                                        // names. Later elements leave those columns blank, so the
                                        // whole member reads as one block.
                                        if (firstelem)
                                        {
                                            var TIPtemp1 = string.Format(
                                            "{0, 8} {1, 8} {2, 8} {3, 15:e6} {4, 15:e6} {5, 15:e6} {6, 15:e6} {7, 15:e6} {8, 15:e6}",
                                            mem, resultCase, nodeName1, values[0, 0], values[1, 0], values[2, 0], values[3, 0], values[4, 0], values[5, 0]);
                                            lisFile.WriteLine(TIPtemp1);
                                            // The midpoint row is labelled with the first node's
                                            // name and uses column 1 of the force array.
                                            if (UseMidpoint)
                                            {
                                                var TIPtemp1_5 = string.Format(
                                                    "{0, 8} {1, 8} {2, 8} {3, 15:e6} {4, 15:e6} {5, 15:e6} {6, 15:e6} {7, 15:e6} {8, 15:e6}",
                                                    mem, resultCase, nodeName1, values[0, 1], values[1, 1], values[2, 1], values[3, 1], values[4, 1], values[5, 1]);
                                                lisFile.WriteLine(TIPtemp1_5);
                                            }

                                            // The trailing newline in this format leaves a blank
                                            // line after each element's group of rows.
                                            var TIPtemp2 =
                                            string.Format(
                                            "{0, 8} {1, 8} {2, 8} {3, 15:e6} {4, 15:e6} {5, 15:e6} {6, 15:e6} {7, 15:e6} {8, 15:e6}\n",
                                            "  ", " ", nodeName2, values[0, 2], values[1, 2], values[2, 2], values[3, 2], values[4, 2], values[5, 2]);
                                            lisFile.WriteLine(TIPtemp2);
                                            firstelem = false;
                                        }
                                        else
                                        {
                                            var TIPtemp1 = string.Format(
                                            "{0, 8} {1, 8} {2, 8} {3, 15:e6} {4, 15:e6} {5, 15:e6} {6, 15:e6} {7, 15:e6} {8, 15:e6}",
                                            "  ", " ", nodeName1, values[0, 0], values[1, 0], values[2, 0], values[3, 0], values[4, 0], values[5, 0]);
                                            lisFile.WriteLine(TIPtemp1);

                                            if (UseMidpoint)
                                            {
                                                var TIPtemp1_5 =
                                                string.Format(
                                                "{0, 8} {1, 8} {2, 8} {3, 15:e6} {4, 15:e6} {5, 15:e6} {6, 15:e6} {7, 15:e6} {8, 15:e6}",
                                                "  ", " ", nodeName1, values[0, 1], values[1, 1], values[2, 1], values[3, 1], values[4, 1], values[5, 1]);
                                                lisFile.WriteLine(TIPtemp1_5);
                                            }

                                            var TIPtemp2 = string.Format(
                                            "{0, 8} {1, 8} {2, 8} {3, 15:e6} {4, 15:e6} {5, 15:e6} {6, 15:e6} {7, 15:e6} {8, 15:e6}\n",
                                            "  ", " ", nodeName2, values[0, 2], values[1, 2], values[2, 2], values[3, 2], values[4, 2], values[5, 2]);
                                            lisFile.WriteLine(TIPtemp2);
                                        }
                                        j = j + 2;
                                    }
                                }
                            }
                        }
                        else
                        {
                            lisFile.Write("\n{0, 15} {1, -20} {2, -30}", "Member Name", mem, " do not exists.");
                        }
                    }
                }
                else
                {
                    // Reached when the case name is not a key of BeamEndForces, for example a
                    // combination name that ExtractBeamEndForces skipped.
                    lisFile.Write("\n{0, 15} {1, -10} {2, -30}","Resultcase", resultCase, " do not exists in BeamForces");
                }
            }
        }

        public string FindJointName(int node)
        {
            // Searches by value linearly. If several names share the node, the last one enumerated
            // wins. An empty string means no name was found.
            string jointname = "";
            foreach (var joint in JointNodeMap)
            {
                if (joint.Value == node)
                {
                    jointname = joint.Key;
                }
            }
            return jointname;
        }

        //find Resultcase name with ires index
        public string FindLCNname(int ires)
        {
            // Looks in the basic case names first and only then in the combination names. Within
            // each, the last match enumerated wins. Returns N/A when neither holds the number.
            string LCName = "";
            bool Exist = false;
            foreach (var name in LCNameIRESMap)
            {
                if (ires == name.Value)
                {
                    LCName = name.Key;
                    Exist = true;
                }
            }

            if (!Exist)
            {
                foreach (var cmbname in LCombNameIRES)
                {
                    if (ires == cmbname.Value)
                    {
                        LCName = cmbname.Key;
                        Exist = true;
                    }
                }
            }

            if (!Exist) LCName = "N/A";

            return LCName;
        }


        /// <summary>
        /// Indexed by the code from GetForceUnit, for example code 1 gives kN.
        /// </summary>
        private static IDictionary<int, string> ForceUnitLabel
           = new Dictionary<int, string>
               {
                    { 0, "N" },
                    { 1, "kN" },
                    { 2, "MN" },
                    { 3, "lbf" },
                    { 4, "kipf" } };

        /// <summary>
        /// Indexed by the code from GetLengthUnit, for example code 2 gives mm.
        /// </summary>
        private static IDictionary<int, string> LengthUnitLabel
         = new Dictionary<int, string>
             {
                    { 0, "m" },
                    { 1, "cm" },
                    { 2, "mm" },
                    { 3, "in" },
                    { 4, "ft" }};

        /// <summary>
        /// Indexed by GetMassUnit. Code 0 means the force and length pair has no entry in that
        /// method's table.
        /// </summary>
        private static IDictionary<int, string> MassUnitLabel
         = new Dictionary<int, string>
             {
                    { 0, "NA" },
                    { 1, "kg" },
                    { 2, "Ton" },
                    { 3, "N/cm*s^2" },
                    { 4, "kN/cm*s^2" },
                    { 5, "1000 kg" },
                    { 6, "1000 Ton" },
                    { 7, "lbf/in*s^2" },
                    { 8, "Slug" },
                    { 9, "kipf/in*s2" },
                    { 10, "1000 Slug" }};

        public int GetForceUnit()
        {
            // Matches UnitFactors[3] against known factors within 0.0001: 1 gives 0 (N), 1000
            // gives 1 (kN), 1000000 gives 2 (MN), 4.4482216 gives 3 (lbf) and 4448.2216 gives 4
            // (kipf). Any other value also yields 0.
            int forceUnit = 0;
            var tol = 0.0001;
            if (Math.Abs(UnitFactors[3] - 1.0) < tol)
            {
                forceUnit = 0;
            }
            else if (Math.Abs(UnitFactors[3] - 1000.0) < tol)
            {
                forceUnit = 1;
            }
            else if (Math.Abs(UnitFactors[3] - 1000000.0) < tol)
            {
                forceUnit = 2;
            }
            else if (Math.Abs(UnitFactors[3] - 4.4482216) < tol)
            {
                forceUnit = 3;
            }
            else if (Math.Abs(UnitFactors[3] - 4448.2216) < tol)
            {
                forceUnit = 4;
            }

            return forceUnit;
        }

        public int GetLengthUnit()
        {
            // Matches UnitFactors[2] within 0.0001: 1 gives 0 (m), 0.01 gives 1 (cm), 0.001 gives
            // 2 (mm), 0.0254 gives 3 (in) and 0.3048 gives 4 (ft). Any other value yields 0.
            int lengthUnit = 0;
            var tol = 0.0001;
            if (Math.Abs(UnitFactors[2] - 1.0) < tol)
            {
                lengthUnit = 0;
            }
            else if (Math.Abs(UnitFactors[2] - 0.01) < tol)
            {
                lengthUnit = 1;
            }
            else if (Math.Abs(UnitFactors[2] - 0.001) < tol)
            {
                lengthUnit = 2;
            }
            else if (Math.Abs(UnitFactors[2] - 0.0254) < tol)
            {
                lengthUnit = 3;
            }
            else if (Math.Abs(UnitFactors[2] - 0.3048) < tol)
            {
                lengthUnit = 4;
            }

            return lengthUnit;
        }

        public int GetMassUnit()
        {
            // Combines the force and length codes through the table below. For example, kN with mm
            // is the pair (1, 2), which gives 6, labelled 1000 Ton. Pairs not listed keep 0,
            // labelled NA.
            var forceunit = GetForceUnit();
            var lengthunit = GetLengthUnit();

            int massunit = 0;
            {         //        kg     Ton       N/cm*s^2  kN/cm*s^2  1000 kg   1000 Ton  lbf/in*s^2  Slug    kipf/in*s2  1000 Slug
                    if (forceunit == 0 && lengthunit == 0) { massunit = 1; }
                    else if (forceunit == 1 && lengthunit == 0) { massunit = 2; }
                    else if (forceunit == 0 && lengthunit == 1) { massunit = 3; }
                    else if (forceunit == 1 && lengthunit == 1) { massunit = 4; }
                    else if (forceunit == 0 && lengthunit == 2) { massunit = 5; }
                    else if (forceunit == 1 && lengthunit == 2) { massunit = 6; }
                    else if (forceunit == 3 && lengthunit == 3) { massunit = 7; }
                    else if (forceunit == 3 && lengthunit == 4) { massunit = 8; }
                    else if (forceunit == 4 && lengthunit == 3) { massunit = 9; }
                    else if (forceunit == 4 && lengthunit == 4) { massunit = 10;}
            };
            return massunit;
        }

        public string GetForceUnitLabel()
        {
            var id = GetForceUnit();
            return ForceUnitLabel[id];
        }

        public string GetLengthUnitLabel()
        {
            var id = GetLengthUnit();
            return LengthUnitLabel[id];
        }

        public string GetMassUnitLabel()
        {
            var id = GetMassUnit();
            return MassUnitLabel[id];
        }

        public int SetUnitFactor(double[] factor)
        {
            // Accepts only a five-element array, copying it and returning 0. Any other length
            // returns 1, but UnitFactors has already been replaced by a zero array of that length.
            var len = factor.Length;
            this.UnitFactors = new double[len];
            if (len == 5)
            {
                for (int i = 0; i < len; i++)
                {
                    this.UnitFactors[i] = factor[i];
                }
            }
            else
            {
                return 1;
            }
            return 0;
        }

        public IDictionary<int, List<int>> GetElementAtNode()
        {
            // Maps each node number from NodeMap to the type 15 elements that use it as end 1 or
            // end 2. For example, element 7 joining nodes 1 and 2 is appended to both lists. An
            // element end whose node is not among the keys is not recorded.
            var Beams_at_Node = new Dictionary<int, List<int>>();
            //nodes are given in the Nodemap values
            foreach (var ri in NodeMap)
            {
                var mEID = ri.Key;
                var mNID = ri.Value;
                var dd = new List<int>();
                if (!Beams_at_Node.ContainsKey(mNID))
                {
                    // Every known node gets an entry, even one with no beams, so its list can be
                    // empty but not missing.
                    Beams_at_Node.Add(mNID, dd);
                }
            }
            //iterate over global elements
            foreach (var ge in this.GELMT)
            {
                var mELNO = ge.Key;
                var info = ge.Value;
                var ityEL = info[1];
                //we are only intersted in beam elements (15)
                if (ityEL != 15) continue;
                var ireodr = info[2];
                var nodeidf = info[3];
                var nodeidt = info[4];

                List<int> OneNode1;
                if (Beams_at_Node.TryGetValue(nodeidf, out OneNode1))
                {
                    OneNode1.Add(mELNO);
                    Beams_at_Node[nodeidf] = OneNode1;
                }
                List<int> OneNode2;
                if (Beams_at_Node.TryGetValue(nodeidt, out OneNode2))
                {
                    OneNode2.Add(mELNO);
                    Beams_at_Node[nodeidt] = OneNode2;
                }
            }
            return Beams_at_Node;
        }

        public int GetElementEnd(int mELNO, int nodeid)
        {
            // Returns 0 when nodeid is the element's first end node, 1 for the second and -1 for
            // neither. The element must exist in GELMT, because Elinfo is indexed without a null
            // check.
            int[] Elinfo;
            GELMT.TryGetValue(mELNO, out Elinfo);
            var ireodr = Elinfo[2];
            var nodeidf = Elinfo[3];
            var nodeidt = Elinfo[4];

            if (nodeid == nodeidf)
            {
                return 0;
            }
            else if (nodeid == nodeidt)
            {
                return 1;
            }
            return -1;
        }

        public double[] GetSAFAC(int mELNO)
        {
            var pi = 3.1415926;

            var SAFAC = new double[3];
            string SECTTypetemp;

            Tools.GetElementSECTType(mELNO, ElmtRef, SECTType, out SECTTypetemp);

            double[] SECTSizetemp;

            Tools.GetElementSECTGeom(mELNO, ElmtRef, SECTSize, out SECTSizetemp);

            var Dout = 0.0;
            var tw = 0.0;

            if (SECTTypetemp == "GPIPE")
            {
                Dout = SECTSizetemp[3];
                tw = SECTSizetemp[4];
                var Atemp = 0.25 * pi * (Dout * Dout - Math.Pow(Dout - 2 * tw, 2));
                var Itemp = pi / 64.0 * (Math.Pow(Dout, 4) - Math.Pow(Dout - 2 * tw, 4)) / (0.5 * Dout);
                SAFAC[0] = 1.0 / Atemp;
                SAFAC[1] = 1.0 / Itemp;
                SAFAC[2] = 1.0 / Itemp;
            }
            else
            {
                // Other section types take the reciprocals of SECTProp entries 3, 9 and 10 for the
                // element's section.
                var thebeamsectproperty = GetElementSectProp(mELNO);
                SAFAC[0] = 1.0 / thebeamsectproperty[3];
                SAFAC[1] = 1.0 / thebeamsectproperty[9];
                SAFAC[2] = 1.0 / thebeamsectproperty[10];
            }

            return SAFAC;
        }

        public double[] GetElementSectProp(int mELNO)
        {
            // Uses ElmtRef index 9 as the key into SECTProp. An unknown key returns def, a
            // one-element zero array.
            int[] elmtrefs;
            ElmtRef.TryGetValue(mELNO, out elmtrefs);
            var GBMREF = elmtrefs[9];

            double[] def = new double[1];

            double[] res;
            if (SECTProp.TryGetValue(GBMREF, out res))
            {
                return res;
            }
            else return def;
        }

        /// <summary>
        /// Only noncollinear support nodes 
        /// </summary>
        private void GetSupportNodes()
        {
            // Checks indices 1 to 6 of each BNBCD entry. Any value above 0.001 marks the node as
            // supported, but any value equal to 3 or 4 excludes it. For example, {n, 1, 1, 1, 0,
            // 0, 0} is kept and {n, 1, 3, 0, 0, 0, 0} is not.
            SupportNodes = new List<int>();
            foreach (var Nodes in NodeBNBCD)
            {
                var nodeid = Nodes.Key;
                var bcinfo = Nodes.Value;
                bool supportNode = false;
                for (int i = 1; i <= 6; i++)
                    if (bcinfo[i] > 0.001) supportNode = true;
                for (int i = 1; i <= 6; i++)
                    if (bcinfo[i] == 3 || bcinfo[i] == 4) supportNode = false;
                if (supportNode)
                {
                    SupportNodes.Add(nodeid);
                }
            }
        }

        private void PopulateRVForces()
        {
            // Data[1] is the result case number and Data[2] is the element number, and each record
            // is filed under element, then case. For example, records for case 1 and case 2 of
            // element 12 end up under key 12 with keys 1 and 2.
            foreach (var forceItem in listRVFORCES)
            {
                var forcedata = forceItem.Data;
                var RC = (int)forcedata[1];
                var IELNO = (int)forcedata[2];

                IDictionary<int, ISifData> rcs;
                if (rvForcesSortedByElementAndRC.TryGetValue(IELNO, out rcs))
                    rcs.Add(RC, forceItem);
                else
                {
                    rvForcesSortedByElementAndRC.Add(IELNO, new Dictionary<int, ISifData>());
                    rvForcesSortedByElementAndRC[IELNO].Add(RC, forceItem);
                }
            }
        }
    }
}
