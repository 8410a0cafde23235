/*
 * Checks PendConfig and PendState with no network: PendConfig reads the tagged, semicolon-ended
 * sections of a config string, and gives its Empty and default constants when a section is
 * missing. Reading back the text from DumpConfig gives the same dump again. PendState.Clone copies
 * each of the seven fields the test compares.
 */
using System;
using Xunit;

namespace ObneVik.Tests
{
    public class DataTests
    {
        [Fact]
        public void ConfigReadsBackEveryValueAndItsOwnDump()
        {
            // Each section is a tag pair followed by a semicolon. FRO holds three numbers with a
            // space after each comma, and these are expected to parse as 3, 10 and 150.
            PendConfig wConfig = new PendConfig("<Buttons>1,2,3,4,5,6,7</Buttons>;\n<Leds>-1,-2,-3,-4,-5,-6,-7</Leds>;\n"
                + "<FRO>3, 10, 150</FRO>;\n<Logging>1</Logging>;");
            Assert.Equal(new short[] { 1, 2, 3, 4, 5, 6, 7 }, wConfig.ButDROs);
            Assert.Equal(new short[] { -1, -2, -3, -4, -5, -6, -7 }, wConfig.LedDROs);
            // FRONum, FROMin and FROMax are put into one array in that order, so one assertion
            // checks all three.
            Assert.Equal(new short[] { 3, 10, 150 }, new[] { wConfig.FRONum, wConfig.FROMin, wConfig.FROMax });
            Assert.True(wConfig.Logging);
            // The test compares dumps, not objects. It passes when reading a dump back and dumping
            // again gives the same text, whatever format DumpConfig uses.
            Assert.Equal(wConfig.DumpConfig(), new PendConfig(wConfig.DumpConfig()).DumpConfig());
        }

        [Fact]
        public void ConfigWithMissingSectionsGivesDefaults()
        {
            PendConfig wConfig = new PendConfig("<Buttons>1,2,3,4,5,6,7</Buttons>;\n<FRO>3, 10, 150</FRO>;\n<Logging>1</Logging>;");
            // Only Leds is missing from this string, yet every field is expected at its default,
            // including Buttons, FRO and Logging, which the string does give. So one missing
            // section is expected to discard the whole string.
            Assert.All(wConfig.ButDROs, v => Assert.Equal(PendConfig.cbfEmpty, v));
            Assert.All(wConfig.LedDROs, v => Assert.Equal(PendConfig.clfEmpty, v));
            Assert.Equal(new short[] { PendConfig.cFROEmpty, PendConfig.cFRODefMin, PendConfig.cFRODefMax },
                new[] { wConfig.FRONum, wConfig.FROMin, wConfig.FROMax });
            Assert.False(wConfig.Logging);

            // Only a missing Logging section turns logging on
            Assert.True(new PendConfig("<Buttons>1</Buttons>;<Leds>1</Leds>;<FRO>1</FRO>;").Logging);
        }

        [Fact]
        public void CloneCopiesAllSevenFields()
        {
            // RecvTime has a 400 ms part, so a clone that kept only whole seconds would fail the
            // comparison.
            PendState wState = new PendState { ButPressed = 1, ButActive = 2, ActiveAxis = 3, EncPos = -4, EndVel = 5,
                FeedRateOverride = 6, RecvTime = new DateTime(2026, 12, 13, 10, 20, 30, 400) };
            // The fields are boxed into arrays in a fixed order. Assert.Equal compares the arrays
            // element by element, so each field is checked by value.
            Func<PendState, object[]> wFields = s => new object[] { s.ButPressed, s.ButActive, s.ActiveAxis, s.EncPos,
                s.EndVel, s.FeedRateOverride, s.RecvTime };
            Assert.Equal(wFields(wState), wFields((PendState)wState.Clone()));
        }
    }
}
