using System.Collections.Generic;
using System.Drawing;
using FireFormPDF;

namespace FireFormInterfaces
{
	/// <summary>
	/// How the printers lay out and mark their pages. Offsets are in points (1/72 inch).
	/// </summary>
	public class PrintParameters {
		public enum FormKindEnum { SingleRecipientPerPage, MultipleRecipientsPerPage }
		public enum PrintTypeEnum { RECIPIENT, INTERNAL }

		public FormKindEnum FormKind { get; set; }
		public List<FieldData> DefaultData { get; set; } = new List<FieldData>();
		public bool IsDraft { get; set; }
		public PrintTypeEnum PrintType { get; set; }
		public PointF PrePrintedOffset { get; set; }
		public SizeF PrePrintedSizeOffset { get; set; }
	}
}
