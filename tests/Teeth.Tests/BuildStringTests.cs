/*
 * Checks that ParseArchetype reads a leading "!name:level" prefix, gives null and level 1 without
 * one, and level 1 when the level isn't a number.
 */
using Teeth;
using Xunit;

namespace Teeth.Tests
{
    public class BuildStringTests
    {
        [Fact]
        public void ParseArchetypeReadsThePrefixAndDefaultsTheLevel()
        {
            Assert.Equal(("mage", 3), Profile.ParseArchetype("!mage:3;knife:1@0,0,0"));
            Assert.Equal(("hunter", 2), Profile.ParseArchetype("!hunter:2"));
            Assert.Equal(((string)null, 1), Profile.ParseArchetype("knife:1@0,0,0"));
            Assert.Equal(("warrior", 1), Profile.ParseArchetype("!warrior:x;knife:1@0,0,0"));
        }
    }
}
