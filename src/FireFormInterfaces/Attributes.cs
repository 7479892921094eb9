using System;

namespace FireFormInterfaces
{
	/// <summary>
	/// Marks a form class with the tax year it belongs to, so the filing program can find it.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class FormYearAttribute : Attribute {
		public int Year { get; }
		public FormYearAttribute(int year) { Year = year; }
	}

	/// <summary>
	/// Marks a form class with the form it handles, such as "1099-B".
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class FormTypeAttribute : Attribute {
		public string FormType { get; }
		public FormTypeAttribute(string formType) { FormType = formType; }
	}

	/// <summary>
	/// Marks a printer class with the file name of the PDF template it fills.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class PrintAttribute : Attribute {
		public string TemplateName { get; }
		public PrintAttribute(string templateName) { TemplateName = templateName; }
	}

	/// <summary>
	/// Names the class that stores a data object in the database.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class DataOperationClassAttribute : Attribute {
		public Type OperationClass { get; }
		public DataOperationClassAttribute(Type operationClass) { OperationClass = operationClass; }
	}

	/// <summary>
	/// Marks a form record class.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class DataObjectAttribute : Attribute {
	}

	/// <summary>
	/// Marks a class that stores form records in the database.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class DataOperationsAttribute : Attribute {
	}
}
