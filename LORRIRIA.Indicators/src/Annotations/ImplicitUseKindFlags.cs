using System;

namespace LORRIRIA.Indicators.Annotations
{
    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Combines flag values 1, 2 and 4, giving 7; InstantiatedNoFixedConstructorSignature is
        /// not included.
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        /// <summary>Only entity marked with attribute considered used</summary>
        Access = 1,

        /// <summary>Indicates implicit assignment to a member</summary>
        Assign = 1 << 1,

        /// <summary>Indicates implicit instantiation of a type with fixed constructor signature. That means any unused constructor parameters won't be reported as such.</summary>
        InstantiatedWithFixedConstructorSignature = 1 << 2,

        /// <summary>Indicates implicit instantiation of a type</summary>
        InstantiatedNoFixedConstructorSignature = 1 << 3
    }

    /// <summary>
    /// Specify what is considered to be used implicitly when marked
    /// with <see cref="UsedImplicitlyAttribute"/> or <see cref="MeansImplicitUseAttribute"/>
    /// </summary>
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        /// <summary>
        /// Default equals Itself, so members are not marked as used unless Members or WithMembers
        /// is set.
        /// </summary>
        Default = Itself,
        /// <summary>
        /// Each value is a separate bit, so WithMembers works out to 1 | 2, which is 3.
        /// </summary>
        Itself = 1,

        /// <summary>Members of entity marked with attribute are considered used</summary>
        Members = 1 << 1,

        /// <summary> Entity marked with attribute and all its members considered used </summary>
        WithMembers = Itself | Members
    }
}
