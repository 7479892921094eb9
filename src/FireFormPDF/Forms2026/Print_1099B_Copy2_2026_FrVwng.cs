/*
 * Produces filled pages of an embedded 1099-B PDF template from a list of arbitrary objects,
 * returning them as a stream or sending them to a printer. The flow runs: ExtractOperableItems
 * selects 1099-B forms, ToFieldData flattens each, FillFormsData arranges the fields into page
 * lists, and Generate applies them to the template. PrintToPDF and Print differ only after the
 * pages are applied, saving to a temp file or to files for Render.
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
    /// These attributes label the class as form 1099-B for 2026 with a PDF name; the methods here
    /// do not consult them.
    /// </summary>
    [FormType("1099-B")]
    [FormYear(2026)]
    [Print("1099B-Copy2-2026-FrVwng.pdf")]
    public class Print_1099B_Copy2_2026_FrVwng : IPrint, IPhysicalPrint
    {
        /// <summary>
        /// The exact manifest name of the embedded template; an unknown name makes
        /// GetManifestResourceStream return null.
        /// </summary>
        public const string RESOURCE_NAME = "e246fb54-5ca5-4ef4-a203-78d5e8bd6ab5";
        /// <summary>
        /// Capacity 1 means FillFormsData emits one page per form and uses suffix 1 on every "#"
        /// field.
        /// </summary>
        public const int FORMS_PER_PAGE = 1;

        /// <summary>
        /// Selects the input objects whose runtime type implements I_1099_B, in order, and drops
        /// the rest quietly.
        /// </summary>
        public List<FireFormInterfaces.Forms2026.I_1099_B> ExtractOperableItems(List<object> objects)
        {
            Type type = typeof(FireFormInterfaces.Forms2026.I_1099_B);

            // IsAssignableFrom accepts subclasses and any implementer of the interface, not only
            // one exact type.
            return objects.Where(q => type.IsAssignableFrom(q.GetType())).Select(q => (FireFormInterfaces.Forms2026.I_1099_B)q).ToList();
        }

        /// <summary>
        /// Returns the filled PDF as a MemoryStream positioned at its start.
        /// </summary>
        public System.IO.Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            List<FireFormInterfaces.Forms2026.I_1099_B> printableItems = ExtractOperableItems(forms);

            // An empty selection, for example input made up only of other form types, throws here.
            if (printableItems.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            List<List<FieldData>> printableForms = new List<List<FieldData>>();

            foreach (var item in printableItems)
            {
                // ToFieldData is invoked on the concrete _1099_B class, which every item is
                // expected to be.
                _1099_B form = item as _1099_B;
                List<FieldData> fieldData = form.ToFieldData();
                printableForms.Add(fieldData);
            }

            // The FormKind setting chooses between repeating one recipient per page and packing
            // several forms per page.
            List<List<FieldData>> data = FillFormsData(printableForms, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.SingleRecipientPerPage, parameters.DefaultData);
            var assembly = Assembly.GetExecutingAssembly();
            // The template is read from this assembly's embedded resources.
            Stream resourceStream = assembly.GetManifestResourceStream(RESOURCE_NAME);

            // Generate receives the template stream, the draft flag and an INTERNAL print-type
            // flag.
            Generate generatePDF = new Generate(resourceStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.INTERNAL);
            foreach (var form in data)
            {
                generatePDF.ApplyDataToPage(form);
            }

            // Write PDF to temp file then read into memory stream
            string tempPath = System.IO.Path.GetTempFileName();
            // Save needs a path, so the PDF goes through a temp file created by GetTempFileName.
            generatePDF.Save(tempPath);
            var ms = new System.IO.MemoryStream(System.IO.File.ReadAllBytes(tempPath));
            ms.Position = 0;
            // The file is removed once its bytes are in memory, so no copy remains on disk.
            System.IO.File.Delete(tempPath);

            return ms;
        }

        /// <summary>
        /// The entry point for physical printing; it has the same validation and page filling as
        /// PrintToPDF.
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

            // The pages are saved to one or more files whose paths are handed to the renderer.
            List<string> filePaths = generatePDF.SaveToFiles();
            Render render = new Render(filePaths, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            render.PrintPdf();
        }

        /// <summary>
        /// Returns one field list per page. Cloning lets a field name be suffixed per slot, so
        /// "Cost#" becomes "Cost#1", without altering the source lists.
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage, List<FieldData> defaultData)
        {
            List<List<FieldData>> returnData = new List<List<FieldData>>();

            // When true, each input form fills a page on its own.
            if (sameRecipientPerPage)
            {
                foreach (var item in data)
                {
                    List<FieldData> fieldData = new List<FieldData>();

                    // The form's fields are copied once for every slot on the page, each copy with
                    // its own suffix; at capacity 1 there is one copy.
                    for (int i = 1; i <= numberOfFormsPerPage; i++)
                    {
                        foreach (var field in item)
                        {
                            FieldData clone = field.Clone();
                            // Only names containing "#" are numbered; other fields keep their
                            // names in every slot.
                            if (clone.Name.Contains("#"))
                            {
                                clone.Name = clone.Name + i.ToString();
                            }

                            fieldData.Add(clone);
                        }

                        // All default fields are added after each slot without filtering.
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
                // Packing starts at slot 1 with an empty page buffer shared by consecutive forms.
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
                        // Only defaults ending in the slot's number belong here, so slot 1 takes
                        // "Name#1" but not "Name#2"; "Name#21" would match too.
                        var slotDefaults = defaultData.Where(q => q.Name.EndsWith(formNo.ToString())).ToList();
                        fieldData.AddRange(slotDefaults);
                    }

                    // A page is complete when the slot equals capacity; at capacity 1 every form
                    // completes one.
                    if (formNo >= numberOfFormsPerPage)
                    {
                        returnData.Add(fieldData);
                        // Zero here becomes 1 after the increment that closes the loop.
                        formNo = 0;
                        fieldData = new List<FieldData>();
                    }

                    formNo += 1;
                }

                // A page with fewer forms than capacity is still emitted; at capacity 1 the buffer
                // is empty by now.
                if (fieldData.Count > 0)
                {
                    returnData.Add(fieldData);
                }
            }

            return returnData;
        }
    }
}
