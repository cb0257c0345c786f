/*
 * Contract for creating GUIDs in one of four sequential layouts, defaulting to
 * SequentialAtEndFromGuid when none is given.
 */
using System;

namespace Pridanor.Common
{
    public enum SequentialGuidType
    {
        SequentialAsString,
        SequentialAsBinary,
        SequentialAtEnd,
        SequentialAtEndFromGuid
    }

    public interface ISequentialGuidGenerator
    {
        Guid NewSequentialGuid(SequentialGuidType guidType = SequentialGuidType.SequentialAtEndFromGuid);
    }
}
