/*
 * Works ProgramService directly against the database. It covers adding and finding programs with
 * their Xml, renaming on a name clash, modifying, deleting by id set, templates, locks, and
 * lookups by state and creating user. Each program gets a GUID-based name, so the lookups by name
 * and user see only this test's rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Service;
using Xunit;

namespace RendaDex.Media.Tests
{
    /// <summary>
    /// ProgramService (programs, their Xml, templates and locks) on the test host's MariaDB.
    /// </summary>
    public class ProgramDataTests
    {
        private static ProgramModel NewProgram(string xml)
        {
            // The name is "Program " plus 32 hex digits. Its first ten characters are therefore
            // that prefix and two hex digits.
            return new ProgramModel { Name = "Program " + Guid.NewGuid().ToString("N"), Xml = xml, CreateUserId = "u1" };
        }

        [Fact]
        public void AddedProgram_IsFoundWithItsXml_AndANameClashGetsANewName()
        {
            var service = new ProgramService();
            ProgramModel program = NewProgram("<program>1</program>");
            string name = program.Name;
            string id = service.Add(program);

            ProgramModel found = service.FindByID(id);
            Assert.Equal(name, found.Name);
            Assert.Equal("<program>1</program>", found.Xml);

            ProgramModel twin = new ProgramModel { Name = name, Xml = "<program>2</program>" };
            // Adding a program with a taken name renames it in place. The new name keeps the first
            // ten characters followed by a dot, and that name is the one stored. The original name
            // still matches a single program.
            string twinId = service.Add(twin);
            Assert.Equal(name.Substring(0, 10) + ".", twin.Name.Substring(0, 11));
            Assert.Equal(twin.Name, service.FindByID(twinId).Name);
            Assert.Single(service.FindByName(name));
        }

        [Fact]
        public void ModifiedProgram_HasTheNewXmlAndName()
        {
            var service = new ProgramService();
            ProgramModel program = NewProgram("<program>old</program>");
            string id = service.Add(program);

            program.Xml = "<program>new</program>";
            program.Remark = "changed";
            // Modify stores Xml and Remark from the model. The name changes through its own call.
            Assert.True(service.Modify(program));
            Assert.True(service.ModifyProgramName(id, program.Name + " renamed"));

            ProgramModel found = service.FindByID(id);
            Assert.Equal("<program>new</program>", found.Xml);
            Assert.Equal("changed", found.Remark);
            Assert.Equal(program.Name + " renamed", found.Name);
        }

        [Fact]
        public void DeletedPrograms_AreGone()
        {
            var service = new ProgramService();
            string id = service.Add(NewProgram("<program/>"));
            // IsExist is true after Add. After deletion it is false, and FindByID returns null.
            Assert.True(service.IsExist(id));

            Assert.True(service.DeleteByIDSet(new List<string> { id }));
            Assert.False(service.IsExist(id));
            Assert.Null(service.FindByID(id));
        }

        [Fact]
        public void Template_IsFoundWithItsXml_UntilDeleted()
        {
            var service = new ProgramService();
            ProgramModel template = NewProgram("<template/>");
            string id = service.AddTemplate(template);

            Assert.Equal("<template/>", service.FindTemplateByID(id).Xml);
            // The call with true is the one whose templates must carry their Xml.
            Assert.Contains(service.FindTemplateByState(null, false), t => t.Id == id);
            Assert.Equal("<template/>", service.FindTemplateByState(null, true).Single(t => t.Id == id).Xml);

            Assert.True(service.DeleteProgramTemplateByIDSet(new List<string> { id }));
            Assert.DoesNotContain(service.FindTemplateByState(null, false), t => t.Id == id);
        }

        [Fact]
        public void LockedProgram_OpensOnlyWithItsPassword()
        {
            var service = new ProgramService();
            string id = service.Add(NewProgram("<program/>"));
            // ModifyProgramLock sets the password that ProgramLockIsOk compares against: the same
            // text passes, any other fails.
            Assert.True(service.ModifyProgramLock(id, "secret"));

            Assert.True(service.ProgramLockIsOk(id, "secret"));
            Assert.False(service.ProgramLockIsOk(id, "other"));
        }

        [Fact]
        public void ProgramsOfState_AreFoundByTheirUsers()
        {
            var service = new ProgramService();
            ProgramModel program = NewProgram("<program/>");
            // A fresh GUID as the creating user means only this program matches the lookup.
            program.CreateUserId = Guid.NewGuid().ToString();
            string id = service.Add(program);

            // FindByStateUserId accepts a list of user ids or a single one. With true, the result
            // carries Xml. A Linked lookup for this user finds nothing, because the program was
            // added as Normal.
            IList<ProgramModel> found = service.FindByStateUserId(ProgramModel.Consts.Type.Normal, new List<string> { program.CreateUserId }, true);
            Assert.Equal(id, found.Single().Id);
            Assert.Equal("<program/>", found[0].Xml);
            Assert.Empty(service.FindByStateUserId(ProgramModel.Consts.Type.Linked, program.CreateUserId, false));
        }
    }
}
