/*
 * Fills an embedded 1099-B PDF template with form data and either returns the result as a stream
 * or prints it. Both public entry points filter the input to 1099-B forms, flatten each to
 * FieldData, and let FillFormsData split the fields into per-page lists. They then push every page
 * list through one Generate instance. The only shared values are the resource name and the page
 * capacity constants.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using FireFormData.Forms2026;
using FireFormInterfaces;

namespace FireFormPDF.Forms2026
{
    /// <summary>
    /// The attributes mark form type 1099-B, year 2026 and a PDF name; this class never reads them.
    /// </summary>
    [FormType("1099-B")]
    [FormYear(2026)]
    [Print("1099B-Copy1-2026-FrVwng.pdf")]
    public class Print_1099B_Copy1_2026_FrVwng : IPrint, IPhysicalPrint
    {
        /// <summary>
        /// Passed to GetManifestResourceStream, which yields null unless an embedded resource has
        /// exactly this name.
        /// </summary>
        public const string RESOURCE_NAME = "5c8b9767-77d9-4164-9a8f-50a6072473dd";
        /// <summary>
        /// With a capacity of 1, FillFormsData places each form alone on a page and suffixes "#"
        /// fields with 1.
        /// </summary>
        public const int FORMS_PER_PAGE = 1;

        /// <summary>
        /// Filters by runtime type rather than declared type, so any class implementing I_1099_B
        /// passes; the original order is preserved.
        /// </summary>
        public List<FireFormInterfaces.Forms2026.I_1099_B> ExtractOperableItems(List<object> objects)
        {
            Type type = typeof(FireFormInterfaces.Forms2026.I_1099_B);

            // Calling GetType on each element means a null entry in the list throws here.
            return objects.Where(q => type.IsAssignableFrom(q.GetType())).Select(q => (FireFormInterfaces.Forms2026.I_1099_B)q).ToList();
        }

        public System.IO.Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            List<FireFormInterfaces.Forms2026.I_1099_B> printableItems = ExtractOperableItems(forms);

            // Nothing to print: the method throws instead of producing an empty PDF.
            if (printableItems.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            List<List<FieldData>> printableForms = new List<List<FieldData>>();

            foreach (var item in printableItems)
            {
                // The interface item is converted to _1099_B because ToFieldData is called on that
                // class.
                _1099_B form = item as _1099_B;
                List<FieldData> fieldData = form.ToFieldData();
                printableForms.Add(fieldData);
            }

            // A SingleRecipientPerPage request repeats each form within its page; any other
            // FormKind fills slots with successive forms. DefaultData is merged in either way.
            List<List<FieldData>> data = FillFormsData(printableForms, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.SingleRecipientPerPage, parameters.DefaultData);
            var assembly = Assembly.GetExecutingAssembly();
            Stream resourceStream = assembly.GetManifestResourceStream(RESOURCE_NAME);

            // The draft flag and whether PrintType is INTERNAL are handed to the generator with
            // the template.
            Generate generatePDF = new Generate(resourceStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.INTERNAL);
            foreach (var form in data)
            {
                generatePDF.ApplyDataToPage(form);
            }

            // Write PDF to temp file then read into memory stream
            string tempPath = System.IO.Path.GetTempFileName();
            // A temp file is the hand-off point, because the PDF is saved by path and then loaded
            // back as bytes.
            generatePDF.Save(tempPath);
            var ms = new System.IO.MemoryStream(System.IO.File.ReadAllBytes(tempPath));
            // After the read, the MemoryStream holds its own copy, so deleting the file does not
            // affect the returned stream.
            ms.Position = 0;
            System.IO.File.Delete(tempPath);

            return ms;
        }

        /// <summary>
        /// Shares every step with PrintToPDF up to page filling, then saves and prints instead of
        /// returning data.
        /// </summary>
        public void Print(List<object> forms, PrintParameters parameters)
        {
            List<FireFormInterfaces.Forms2026.I_1099_B> printableItems = ExtractOperableItems(forms);

            if (printableItems.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            List<List<FieldData>> printableForms = new List<List<FieldData>>();

            foreach (var item in printableItems)
            {
                _1099_B form = item as _1099_B;
                List<FieldData> fieldData = form.ToFieldData();
                printableForms.Add(fieldData);
            }

            List<List<FieldData>> data = FillFormsData(printableForms, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.SingleRecipientPerPage, parameters.DefaultData);
            var assembly = Assembly.GetExecutingAssembly();
            Stream resourceStream = assembly.GetManifestResourceStream(RESOURCE_NAME);

            Generate generatePDF = new Generate(resourceStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.INTERNAL);
            foreach (var form in data)
            {
                generatePDF.ApplyDataToPage(form);
            }

            // SaveToFiles returns a list of paths rather than a single file, and all of them are
            // handed to Render.
            List<string> filePaths = generatePDF.SaveToFiles();
            // The pre-printed position and size offsets travel to Render unchanged.
            Render render = new Render(filePaths, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            render.PrintPdf();
        }

        /// <summary>
        /// Groups flattened forms into page-sized field lists, cloning each field and appending the
        /// slot number to names containing "#". For example, "Amount#" becomes "Amount#1" in slot
        /// 1.
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage, List<FieldData> defaultData)
        {
            List<List<FieldData>> returnData = new List<List<FieldData>>();

            // The same-recipient branch produces exactly one page per input form.
            if (sameRecipientPerPage)
            {
                foreach (var item in data)
                {
                    List<FieldData> fieldData = new List<FieldData>();

                    // For each slot 1..numberOfFormsPerPage the whole form is copied again with
                    // that slot's suffix; at capacity 1 the loop runs once.
                    for (int i = 1; i <= numberOfFormsPerPage; i++)
                    {
                        foreach (var field in item)
                        {
                            FieldData clone = field.Clone();
                            if (clone.Name.Contains("#"))
                            {
                                clone.Name = clone.Name + i.ToString();
                            }

                            fieldData.Add(clone);
                        }

                        // All defaults are added for every slot, with no name filtering in this
                        // branch.
                        if (defaultData.Count > 0)
                        {
                            fieldData.AddRange(defaultData);
                        }
                    }

                    returnData.Add(fieldData);
                }
            }
            else
            {
                // The slot counter and page buffer persist across forms, so consecutive forms
                // share a page until it fills.
                int formNo = 1;
                List<FieldData> fieldData = new List<FieldData>();

                foreach (var item in data)
                {
                    foreach (var field in item)
                    {
                        FieldData clone = field.Clone();
                        if (clone.Name.Contains("#"))
                        {
                            clone.Name = clone.Name + formNo.ToString();
                        }

                        fieldData.Add(clone);
                    }

                    if (defaultData.Count > 0)
                    {
                        // The defaults are filtered to names ending in the current slot number, so
                        // with formNo 1, "Date#1" is included and "Date#3" is not.
                        var slotDefaults = defaultData.Where(q => q.Name.EndsWith(formNo.ToString())).ToList();
                        fieldData.AddRange(slotDefaults);
                    }

                    // Once the slot reaches capacity, the page is stored and a new buffer is
                    // started; at capacity 1 this happens after every form.
                    if (formNo >= numberOfFormsPerPage)
                    {
                        returnData.Add(fieldData);
                        // It is reset to 0 rather than 1 because formNo += 1 follows immediately.
                        formNo = 0;
                        fieldData = new List<FieldData>();
                    }

                    formNo += 1;
                }

                // Adds a final page that was left short of capacity; at capacity 1 no such page
                // remains.
                if (fieldData.Count > 0)
                {
                    returnData.Add(fieldData);
                }
            }

            return returnData;
        }
    }
}
