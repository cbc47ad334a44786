using System;
using System.Collections.Generic;
using FDScriptingContract.ApplicationState;
using Xunit;

namespace SelsaLia.Tests.Leaf
{
    public class ApplicationStateTests
    {
        [Fact]
        public void CloneIsEqualAndIndependent()
        {
            var state = new TargetApplicationState();
            state.Patient.FirstName = "Ann";
            state.Patient.MRN = "123";
            state.Patient.AdditionalProperties["room"] = "4";
            state.AdditionalProperties["k"] = "v";

            var clone = state.Clone();

            Assert.Equal(state, clone);
            // The clone's nested dictionary is a separate copy, so changing it makes the clone
            // differ from the original.
            clone.Patient.AdditionalProperties["room"] = "5";
            Assert.NotEqual(state, clone);
        }

        [Fact]
        public void EmptyAndNullStringsCompareEqualButNullPartDoesNot()
        {
            var a = new TargetApplicationState();
            var b = new TargetApplicationState();
            a.Patient.LastName = "";
            b.Patient.LastName = null;
            // An empty string and null compare equal for string members.
            Assert.Equal(a, b);

            b.Patient = null;
            // A null part does not equal an empty part, but two null parts are equal.
            Assert.NotEqual(a, b);
            a.Patient = null;
            Assert.Equal(a, b);

            a.AdditionalProperties = new Dictionary<string, string> { ["x"] = "1" };
            b.AdditionalProperties = new Dictionary<string, string> { ["y"] = "1" };
            // Same count and same values, but different keys, are unequal.
            Assert.NotEqual(a, b);
        }

        [Fact]
        public void MeaningfulDataIgnoresEmptyValues()
        {
            var state = new TargetApplicationState();
            Assert.False(state.ContainsMeaningfulData());

            // "", "{}", "[]", a quoted empty string and DateTime.MinValue all count as empty.
            state.AdditionalProperties["a"] = "";
            state.AdditionalProperties["b"] = "{}";
            state.AdditionalProperties["c"] = "[]";
            state.AdditionalProperties["d"] = "\"\"";
            state.Patient.DOB = DateTime.MinValue;
            Assert.False(state.ContainsMeaningfulData());

            state.Physician.Attending = "Dr. B";
            Assert.True(state.ContainsMeaningfulData());
            // The static form is false for null.
            Assert.False(TargetApplicationState.ContainsMeaningfulData(null));
        }
    }
}
