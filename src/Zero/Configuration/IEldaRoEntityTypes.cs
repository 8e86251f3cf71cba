/*
 * Holds settable Type references for the user, role, tenant, function, state, attachment and help
 * entity classes.
 */
using System;

namespace EldaRo.Zero.Configuration
{
    public interface IEldaRoEntityTypes
    {
        Type User { get; set; }

        Type Role { get; set; }

        Type Tenant { get; set; }
        Type Function { get; set; }
        Type State { get; set; }
        Type AttachFile { get; set; }
        Type Help { get; set; }

    }
}
