namespace CalleLia.Consts {
	using System;
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// Channel layout of each LoRa sensor kind (the Kind field of the payload header).
	/// </summary>
	public static class LoraSensorConsts {
		public enum QuantityEnum {
			Temperature,
			Humidity,
			Pressure,
			BinaryInput
		}

		/// <summary>
		/// One channel: its number (1..4), how its raw value is scaled (value = raw / Koef) and
		/// what it measures.
		/// </summary>
		public sealed class ChSpec {
			public byte ChNum { get; }
			public QuantityEnum QuantityEnum { get; }
			public int Koef { get; }
			public bool IsBin => QuantityEnum == QuantityEnum.BinaryInput;
			public bool IsPress => QuantityEnum == QuantityEnum.Pressure;

			public ChSpec(byte chNum, QuantityEnum quantity, int koef) {
				ChNum = chNum;
				QuantityEnum = quantity;
				Koef = koef;
			}
		}

		/// <summary>
		/// Channels of one kind, in the order their data follow the header.
		/// </summary>
		public sealed class DevSpec {
			public byte Kind { get; }
			public string Name { get; }
			public IReadOnlyList<ChSpec> ChSpecs { get; }
			public bool HasPress => ChSpecs.Any(ch => ch.IsPress);

			public DevSpec(byte kind, string name, params ChSpec[] chSpecs) {
				Kind = kind;
				Name = name;
				ChSpecs = chSpecs;
			}

			public bool HasChannel(byte chNum) {
				return ChSpecs.Any(ch => ch.ChNum == chNum);
			}
		}

		private static readonly Dictionary<byte, DevSpec> DevSpecs = new DevSpec[] {
			new DevSpec(1, "Temperature", new ChSpec(1, QuantityEnum.Temperature, 10)),
			new DevSpec(2, "Temperature, humidity",
				new ChSpec(1, QuantityEnum.Temperature, 10),
				new ChSpec(2, QuantityEnum.Humidity, 10)),
			new DevSpec(3, "Temperature, humidity, pressure",
				new ChSpec(1, QuantityEnum.Temperature, 10),
				new ChSpec(2, QuantityEnum.Humidity, 10),
				new ChSpec(3, QuantityEnum.Pressure, 10)),
			new DevSpec(4, "Two binary inputs",
				new ChSpec(1, QuantityEnum.BinaryInput, 1),
				new ChSpec(2, QuantityEnum.BinaryInput, 1)),
			new DevSpec(5, "External Pt1000 probe, binary input",
				new ChSpec(1, QuantityEnum.Temperature, 10),
				new ChSpec(4, QuantityEnum.BinaryInput, 1)),
		}.ToDictionary(spec => spec.Kind);

		/// <summary>
		/// Throws NotSupportedException for a kind that is not in the table.
		/// </summary>
		public static DevSpec GetDevSpec(byte kind) {
			DevSpec devSpec;
			if(!DevSpecs.TryGetValue(kind, out devSpec))
				throw new NotSupportedException($"Unknown LoRa sensor kind: {kind}");
			return devSpec;
		}
	}
}
