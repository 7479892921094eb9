/*
 * Fills an embedded 1099-B template PDF from input objects and either streams the result back or
 * prints it. The input is narrowed to 1099-B forms, each form's fields are extracted, and
 * FillFormsData turns them into page-sized lists. A Generate instance over the template then
 * receives every page list in turn. After that, PrintToPDF reads a temp file into memory, while
 * Print saves files and renders them through Render.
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
    /// The attributes associate the class with form 1099-B, year 2026 and a PDF name, without being
    /// read here.
    /// </summary>
    [FormType("1099-B")]
    [FormYear(2026)]
    [Print("1099B-Copy2-Backer-2026-FrVwng.pdf")]
    public class Print_1099B_Copy2_Backer_2026_FrVwng : IPrint, IPhysicalPrint
    {
        /// <summary>
        /// Identifies the embedded template; GetManifestResourceStream returns null if no resource
        /// has this exact name.
        /// </summary>
        public const string RESOURCE_NAME = "12bb4f40-8df2-461c-850d-1190396b4ba1";
        /// <summary>
        /// FillFormsData uses this as slots per page; 1 gives each form a page and suffix 1 on "#"
        /// fields.
        /// </summary>
        public const int FORMS_PER_PAGE = 1;

        /// <summary>
        /// Returns the subset of objects whose runtime type implements I_1099_B, cast and in
        /// original order.
        /// </summary>
        public List<FireFormInterfaces.Forms2026.I_1099_B> ExtractOperableItems(List<object> objects)
        {
            Type type = typeof(FireFormInterfaces.Forms2026.I_1099_B);

            // Objects of other types are skipped, while a null element throws at GetType.
            return objects.Where(q => type.IsAssignableFrom(q.GetType())).Select(q => (FireFormInterfaces.Forms2026.I_1099_B)q).ToList();
        }

        /// <summary>
        /// Runs the full fill and returns the PDF bytes as a MemoryStream.
        /// </summary>
        public System.IO.Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            List<FireFormInterfaces.Forms2026.I_1099_B> printableItems = ExtractOperableItems(forms);

            // The method stops with an exception when no 1099-B form was found.
            if (printableItems.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            List<List<FieldData>> printableForms = new List<List<FieldData>>();

            foreach (var item in printableItems)
            {
                // The item is treated as the concrete _1099_B to call ToFieldData, so it must be
                // of that class.
                _1099_B form = item as _1099_B;
                List<FieldData> fieldData = form.ToFieldData();
                printableForms.Add(fieldData);
            }

            // SingleRecipientPerPage repeats each form in every slot of its page; any other
            // FormKind packs successive forms, with DefaultData merged in.
            List<List<FieldData>> data = FillFormsData(printableForms, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.SingleRecipientPerPage, parameters.DefaultData);
            var assembly = Assembly.GetExecutingAssembly();
            // Reads the template from this assembly's embedded resources.
            Stream resourceStream = assembly.GetManifestResourceStream(RESOURCE_NAME);

            // The template, draft flag and INTERNAL print-type flag configure the generator.
            Generate generatePDF = new Generate(resourceStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.INTERNAL);
            foreach (var form in data)
            {
                generatePDF.ApplyDataToPage(form);
            }

            // Write PDF to temp file then read into memory stream
            string tempPath = System.IO.Path.GetTempFileName();
            // The temp file from GetTempFileName receives the saved PDF, which is then loaded into
            // memory in one read.
            generatePDF.Save(tempPath);
            var ms = new System.IO.MemoryStream(System.IO.File.ReadAllBytes(tempPath));
            ms.Position = 0;
            // Deleting is safe for the caller because the MemoryStream keeps its own byte array.
            System.IO.File.Delete(tempPath);

            return ms;
        }

        /// <summary>
        /// Fills the pages as PrintToPDF does, then prints them instead of returning them.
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

            // Saved page files are listed by path for the renderer.
            List<string> filePaths = generatePDF.SaveToFiles();
            Render render = new Render(filePaths, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            render.PrintPdf();
        }

        /// <summary>
        /// Splits flattened forms into page field lists, cloning each field and numbering "#" names
        /// by slot, so "Sale#" in slot 1 becomes "Sale#1".
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage, List<FieldData> defaultData)
        {
            List<List<FieldData>> returnData = new List<List<FieldData>>();

            // With this flag set, one page is built per form.
            if (sameRecipientPerPage)
            {
                foreach (var item in data)
                {
                    List<FieldData> fieldData = new List<FieldData>();

                    // The loop repeats the form once per slot with that slot's suffix; at capacity
                    // 1 it runs a single time.
                    for (int i = 1; i <= numberOfFormsPerPage; i++)
                    {
                        foreach (var field in item)
                        {
                            FieldData clone = field.Clone();
                            // Fields without "#" are copied unchanged, so they carry the same name
                            // in every slot.
                            if (clone.Name.Contains("#"))
                            {
                                clone.Name = clone.Name + i.ToString();
                            }

                            fieldData.Add(clone);
                        }

                        // Each slot is followed by all defaults, with no filtering by name.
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
                // The slot number and the page buffer carry over from one form to the next until
                // the page fills.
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
                        // Defaults are narrowed to names ending in the slot number. For slot 1,
                        // "Id#1" qualifies and "Id#4" does not, though "Id#31" would.
                        var slotDefaults = defaultData.Where(q => q.Name.EndsWith(formNo.ToString())).ToList();
                        fieldData.AddRange(slotDefaults);
                    }

                    // When the slot reaches capacity, the page is saved and a fresh one begun; at
                    // capacity 1 this happens for each form.
                    if (formNo >= numberOfFormsPerPage)
                    {
                        returnData.Add(fieldData);
                        // Resetting to 0 lets the following increment start the next page at slot
                        // 1.
                        formNo = 0;
                        fieldData = new List<FieldData>();
                    }

                    formNo += 1;
                }

                // Emits a last page with fewer forms than capacity; with one form per page nothing
                // is left over.
                if (fieldData.Count > 0)
                {
                    returnData.Add(fieldData);
                }
            }

            return returnData;
        }
    }
}
