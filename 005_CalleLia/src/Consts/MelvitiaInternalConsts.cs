namespace CalleLia.Consts {
	using System;

	/// <summary>
	/// Fixed system accounts whose Guids must match rows in the Users table.
	/// </summary>
	public static class MelvitiaInternalConsts {
		/// <summary>
		/// Well-known SYSTEM users down in Users table.
		/// NOTE that all users are duplicated in the C# world in the form of ValueTuple of Guid and string.
		/// </summary>
		public static class Users {
			public static readonly (Guid, string) JP_COM = (new Guid("{8E5324E0-A710-414C-A6CA-546705A9E453}"), "first.user@vendor-com.example");
			public static readonly (Guid, string) JP_CZ = (new Guid("{DB751E3D-8BBB-47BD-9869-138AB4140F8C}"), "first.user@vendor-cz.example");
			public static readonly (Guid, string) PB_GMAIL = (new Guid("{FB9B123C-531B-4265-9B68-917A67AA7EF2}"), "second.user@mail.example");
			public static readonly (Guid, string) PB_COM = (new Guid("{BAEB632F-2139-492F-B9BB-EB4E8D893553}"), "second.user@vendor-com.example");
			public static readonly (Guid, string) PB_CZ = (new Guid("{38422FED-FE72-4B00-9D50-E2942D3E6AF0}"), "second.user@vendor-cz.example");
			public static readonly (Guid, string) TT_COM = (new Guid("{8FE6F6E6-6BD9-4610-B6A7-FDC886BA5A03}"), "third.user@vendor-com.example");
			public static readonly (Guid, string) TT_CZ = (new Guid("{7FB2DFA4-D97A-4F38-8842-D5F644730D17}"), "third.user@vendor-cz.example");
			public static readonly (Guid, string) TT_TISCALI = (new Guid("{DDA0FEAE-2F89-4488-838C-C0FBD9FC6421}"), "third.user@isp.example");
		}
	}
}
