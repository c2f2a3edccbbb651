/*
 * Checks member force routines against hand statics of the sample frame. It covers forces along
 * one element built from its end forces and line loads, the buckling load of a column cut into
 * segments, and forces along a whole member built from every element's data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace SINReadAndProcessing.Tests
{
    public class MemberTests
    {
        [Fact]
        public void InternalForcesFromOneElementsEndForcesAndLineLoads()
        {
            FEModel model = Sample.Open(Sample.SamplePath).GetFEModel();
            // rpos runs from 0 at the element's first end to 1 at its far end. ires picks the
            // result case whose end forces and line loads are fed in.
            Func<int, int, double, double[]> at = (element, ires, rpos) => Tools.CalOneElementInternalForces(element, rpos,
                model.GELMT, model.ElmtRef, model.NODEXYZ, model.ECCBook, model.ElmtGUNIV,
                model.GetOneElementEndForces(element, ires), model.GetOneElementLineLoads(element, ires));

            // B1 under 10 kN/m over 6 m, at mid-span and at its far end.
            Sample.Equal(new double[] { 0, 0, 0, 0, 45, 0 }, at(2, 1, 0.5));
            // At the far end the moment falls to zero and the shear is wL/2 = 10 × 6 / 2 = 30.
            Sample.Equal(new double[] { 0, 0, 30, 0, 0, 0 }, at(2, 1, 1.0));
            // C1 in the wind case: shear 30 kN, no line load.
            Sample.Equal(new double[] { 20, -30, 0, 0, 0, -60 }, at(1, 2, 0.5));
        }

        [Fact]
        public void BucklingLoadOfAUniformColumnIsEulers()
        {
            double emod = 2.1e8, inertia = 1e-4, length = 10;
            var lengths = new List<double> { 2.5, 2.5, 2.5, 2.5 };
            var areas = new List<double> { 0.01, 0.01, 0.01, 0.01 };
            var moduli = new List<double> { emod, emod, emod, emod };
            var inertias = new List<double> { inertia, inertia, inertia, inertia };

            // Four 2.5 m segments of equal section make a 10 m column, so the result should match
            // Euler's pin-ended load π²EI/L² = π² × 2.1e8 × 1e-4 / 100 ≈ 2073, to within 0.1 %.
            double load = Tools.GetBeamColumnBucklingLoad(lengths, areas, moduli, inertias);

            double euler = Math.PI * Math.PI * emod * inertia / (length * length);
            Assert.InRange(load, euler * 0.999, euler * 1.001);
        }

        [Fact]
        public void ForcesAtTheFarEndOfAMemberAreThoseAtTheEndOfItsLastElement()
        {
            FEModel model = Sample.Open(Sample.SamplePath).GetFEModel();
            var lineLoads = new Dictionary<int, List<double[]>>();
            // Line loads of case 1 are gathered for every element, keyed by element number, since
            // the member routine takes them for the whole model.
            foreach (int element in model.GELMT.Keys) lineLoads.Add(element, model.GetIELNOLineLoadFromlistBELOAD1(element, 1));
            IDictionary<int, double[,]> endForces = model.GetALLElementForcesofResultcase(1);
            Func<double, double[]> at = rpos => Tools.GetBeamPositionalForces(2, rpos, 1, model.SCONCEPT, model.SCONMESH, model.GELMT,
                model.NODEXYZ, model.ECCBook, model.ElmtRef, model.ElmtGUNIV, endForces, lineLoads, new StreamWriter(Stream.Null));

            // B1 carries 10 kN/m over 6 m: the shear at its ends is 30 kN and its moment 45 kNm at mid-span.
            Sample.Equal(new double[] { 0, 0, 30, 0, 0, 0 }, at(1.0));
            // Member 2 is B1, made of element 2 alone, so this route must give the same numbers as
            // the element route above.
            Sample.Equal(new double[] { 0, 0, 0, 0, 45, 0 }, at(0.5));
        }
    }
}
