/*
 * Declares the enums and COM interop interfaces that let managed code call ADOX objects: users and
 * groups read and change permissions, users change passwords, and users, groups and tables are
 * given a parent catalog. Each interface is marked ComImport and its members InternalCall, so the
 * runtime forwards each call to the COM object behind it, by vtable slot or by the stated dispatch
 * ID. The derived interfaces _User and _Group declare all of their base members again with new,
 * because COM interop builds a derived interface's vtable only from the members that interface
 * declares itself.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Reflection;

namespace ADOX
{

	#region Enumerations

	/// <summary>
	/// Passed as the Action of SetPermissions to choose whether Rights are denied, granted, revoked
	/// or set on the object.
	/// </summary>
	public enum ActionEnum
	{
		adAccessDeny = 1,
		adAccessGrant = 2,
		adAccessRevoke = 3,
		adAccessSet = 4
	}

	/// <summary>
	/// Bit values that are ORed together for SetPermissions and read back from GetPermissions; for
	/// example adRightRead | adRightUpdate is 0x80000000 | 0x40000000, which as an int is
	/// -1073741824.
	/// </summary>
	public enum RightsEnum
	{
		adRightCreate = 0x8000,
		adRightDelete = 0x10000,
		adRightDrop = 0x100,
		adRightExclusive = 0x200,
		adRightExecute = 0x20000000,
		adRightMaximumAllowed = 0x2000000,
		/// <summary>
		/// 0x80000000 does not fit in a positive int, so the sign bit is written as int.MinValue.
		/// </summary>
		adRightRead = -2147483648,
		adRightReadDesign = 0x400,
		adRightReadPermissions = 0x20000,
		adRightReference = 0x1000000,
		adRightUpdate = 0x40000000,
		adRightUpdateDesign = 0x800,
		adRightWithGrant = 0x1000,
		adRightWrite = 0x4000,
		adRightWriteDesign = 0x80000,
		adRightWriteOwner = 0x80000
	}

	public enum ObjectTypeEnum
	{
		adPermObjColumn = 4,
		adPermObjDatabase = 1,
		adPermObjProcedure = 3,
		adPermObjProviderSpecific = -1,
		adPermObjTable = 2,
		adPermObjView = 5
	}

	public enum InheritTypeEnum
	{
		/// <summary>
		/// Equals adInheritContainers (1) | adInheritObjects (2).
		/// </summary>
		adInheritBoth = 3,
		adInheritNone = 0,
		adInheritNoPropogate = 4,
		adInheritObjects = 2,
		adInheritContainers = 1
	}

	#endregion


	#region Interfaces
	[ComImport]
	[Guid("00000619-0000-0010-8000-00AA006D2EA4")]
	[TypeLibType((short)4288)]
	[DefaultMember("Name")]
	[ComVisible(true)]
	public interface _User25
	{
		/// <summary>
		/// Name and ObjectTypeId are marshaled as VARIANTs, ObjectTypeId may be omitted, and the
		/// result holds the rights bits.
		/// </summary>
		[DispId(2)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		RightsEnum GetPermissions([In][MarshalAs(UnmanagedType.Struct)] object Name, [In] ObjectTypeEnum ObjectType, [In][Optional][MarshalAs(UnmanagedType.Struct)] object ObjectTypeId);
		/// <summary>
		/// When Inherit is left out, adInheritNone (0) is passed.
		/// </summary>
		[DispId(3)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void SetPermissions([In][MarshalAs(UnmanagedType.Struct)] object Name, [In] ObjectTypeEnum ObjectType, [In] ActionEnum Action, [In] RightsEnum Rights, [Optional][In][DefaultParameterValue(InheritTypeEnum.adInheritNone)]  InheritTypeEnum Inherit, [In][Optional][MarshalAs(UnmanagedType.Struct)] object ObjectTypeId);
		[DispId(4)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void ChangePassword([In][MarshalAs(UnmanagedType.BStr)] string OldPassword, [In][MarshalAs(UnmanagedType.BStr)] string NewPassword);
	}

	[ComImport]
	[Guid("00000627-0000-0010-8000-00AA006D2EA4")]
	[TypeLibType((short)4288)]
	[DefaultMember("Name")]
	[ComVisible(true)]
	public interface _User : ADOX._User25
	{
		/// <summary>
		/// Declared first and in the base order so they keep the same vtable slots as in _User25;
		/// moving them or putting members above them would shift every later slot.
		/// </summary>
		[DispId(2)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		new RightsEnum GetPermissions([In][MarshalAs(UnmanagedType.Struct)] object Name, [In] ObjectTypeEnum ObjectType, [In][Optional][MarshalAs(UnmanagedType.Struct)] object ObjectTypeId);
		[DispId(3)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		new void SetPermissions([In][MarshalAs(UnmanagedType.Struct)] object Name, [In] ObjectTypeEnum ObjectType, [In] ActionEnum Action, [In] RightsEnum Rights, [Optional][In][DefaultParameterValue(InheritTypeEnum.adInheritNone)] InheritTypeEnum Inherit, [In][Optional][MarshalAs(UnmanagedType.Struct)] object ObjectTypeId);
		[DispId(4)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		new void ChangePassword([In][MarshalAs(UnmanagedType.BStr)] string OldPassword, [In][MarshalAs(UnmanagedType.BStr)] string NewPassword);
		/// <summary>
		/// Property-put accessor (SpecialName, dispatch ID 7) that hands the object a Catalog as an
		/// interface pointer.
		/// </summary>
		[DispId(7)]
		[SpecialName]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void let_ParentCatalog([In][MarshalAs(UnmanagedType.Interface)] Catalog ppvObject);
	}

	
	/// <summary>
	/// TypeLibType 4304 is the 4288 used by the other interfaces plus the hidden flag, 16.
	/// </summary>
	[ComImport]
	[Guid("00000616-0000-0010-8000-00AA006D2EA4")]
	[TypeLibType((short)4304)]
	[DefaultMember("Name")]
	[ComVisible(true)]
	public interface _Group25
	{
		[DispId(2)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		RightsEnum GetPermissions([In][MarshalAs(UnmanagedType.Struct)] object Name, [In] ObjectTypeEnum ObjectType, [In][Optional][MarshalAs(UnmanagedType.Struct)] object ObjectTypeId);
		[DispId(3)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void SetPermissions([In][MarshalAs(UnmanagedType.Struct)] object Name, [In] ObjectTypeEnum ObjectType, [In] ActionEnum Action, [In] RightsEnum Rights, [Optional][In][DefaultParameterValue(InheritTypeEnum.adInheritNone)] InheritTypeEnum Inherit, [In][Optional][MarshalAs(UnmanagedType.Struct)] object ObjectTypeId);
	}

	[ComImport]
	[TypeLibType((short)4288)]
	[Guid("00000628-0000-0010-8000-00AA006D2EA4")]
	[DefaultMember("Name")]
	[ComVisible(true)]
	public interface _Group : ADOX._Group25
	{
		/// <summary>
		/// Kept ahead of let_ParentCatalog for the same vtable-order reason as in _User;
		/// let_ParentCatalog uses dispatch ID 6 here, not the 7 of _User.
		/// </summary>
		[DispId(2)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		new RightsEnum GetPermissions([In][MarshalAs(UnmanagedType.Struct)] object Name, [In] ObjectTypeEnum ObjectType, [In][Optional][MarshalAs(UnmanagedType.Struct)] object ObjectTypeId);
		[DispId(3)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		new void SetPermissions([In][MarshalAs(UnmanagedType.Struct)] object Name, [In] ObjectTypeEnum ObjectType, [In] ActionEnum Action, [In] RightsEnum Rights, [Optional][In][DefaultParameterValue(InheritTypeEnum.adInheritNone)] InheritTypeEnum Inherit, [In][Optional][MarshalAs(UnmanagedType.Struct)] object ObjectTypeId);
		[DispId(6)]
		[SpecialName]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void let_ParentCatalog([In][MarshalAs(UnmanagedType.Interface)] Catalog ppvObject);

	}

	[ComImport]
	[TypeLibType((short)4288)]
	[Guid("00000610-0000-0010-8000-00AA006D2EA4")]
	[DefaultMember("Columns")]
	[ComVisible(true)]
	public interface _Table
	{
		[DispId(8)]
		[SpecialName]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void let_ParentCatalog([In][MarshalAs(UnmanagedType.Interface)] Catalog ppvObject);
	}

	[ComImport]
	[TypeLibType((short)4288)]
	[Guid("00000513-0000-0010-8000-00AA006D2EA4")]
	[ComVisible(true)]
	public interface _DynaCollection : ADOX._Collection
	{
		[DispId(1610743808)]
		int Count { [MethodImpl(MethodImplOptions.InternalCall), DispId(1610743808)] get; }

		/// <summary>
		/// Dispatch ID -4 is DISPID_NEWENUM; the custom marshaler wraps the COM IEnumVARIANT as an
		/// IEnumerator so foreach works over the collection, and FRestricted keeps the member out
		/// of macro languages.
		/// </summary>
		[DispId(-4)]
		[TypeLibFunc(TypeLibFuncFlags.FRestricted)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
		new System.Collections.IEnumerator GetEnumerator();

		[DispId(1610743810)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		new void Refresh();

		[DispId(1610809344)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void Append([In][MarshalAs(UnmanagedType.IDispatch)] object Object);

		[DispId(1610809345)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void Delete([In][MarshalAs(UnmanagedType.Struct)] object Item);
	}
	#endregion
}
