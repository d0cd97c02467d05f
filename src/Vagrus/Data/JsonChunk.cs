/*
 * Serialization shapes for event data. A JsonEventChunk holds event metadata, tag and occurrence
 * lists, and its ordered steps, and each JsonStepChunk holds its list of choices.
 */
using System.Collections.Generic;

namespace Vagrus.Data
{
    public class JsonEventChunk
    {
        /// <summary>
        /// String fields default to empty and lists to new instances, so a freshly built chunk has
        /// no null members.
        /// </summary>
        public string uid = "";
        public string title = "";
        public string readiness = "";
        public string freq = "";

        public int created;
        public string createuser = "";

        public int commited;
        public string lastcommit = "";

        public string lockedby = "";

        public string settings = "";

        public int deleted;
        public string deleteuser = "";

        public List<string> tags = new();

        public List<string> occurrence = new();

        public List<JsonStepChunk> steps = new();

        public int version;
    }

    public class JsonStepChunk
    {
        public string uid = "";
        public string eventuid = "";
        public string title = "";
        public string description = "";

        public List<JsonChoiceChunk> choices = new();
    }
}
