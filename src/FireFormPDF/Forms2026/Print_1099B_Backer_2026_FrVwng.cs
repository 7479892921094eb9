/*
 * Turns a mixed list of objects into filled pages of an embedded 1099-B PDF template, either as an
 * in-memory PDF or as a physical print job. PrintToPDF and Print share the same front half:
 * ExtractOperableItems keeps the 1099-B forms, each form becomes a list of FieldData, and
 * FillFormsData groups those fields into one list per page. The page lists are applied in order to
 * a Generate built over the template stream. PrintToPDF then copies a saved temp file into memory,
 * while Print saves files and passes their paths to Render.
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
    /// The attributes tag the class with form type 1099-B, year 2026 and a PDF name; nothing in
    /// this class reads them itself.
    /// </summary>
    [FormType("1099-B")]
    [FormYear(2026)]
    [Print("1099B-Backer-2026-FrVwng.pdf")]
    public class Print_1099B_Backer_2026_FrVwng : IPrint, IPhysicalPrint
    {
        /// <summary>
        /// Manifest resource name of the embedded template; it must match exactly, since
        /// GetManifestResourceStream returns null for a name it does not know.
        /// </summary>
        public const string RESOURCE_NAME = "4ce2495a-ab57-40b3-a82c-f6fbd0136c63";
        /// <summary>
        /// Page capacity passed to FillFormsData; at 1, every form gets its own page and every "#"
        /// field gets the suffix 1.
        /// </summary>
        public const int FORMS_PER_PAGE = 1;

        /// <summary>
        /// Keeps, in input order, only the objects whose runtime type implements I_1099_B, and
        /// casts them; every other object is dropped without error.
        /// </summary>
        public List<FireFormInterfaces.Forms2026.I_1099_B> ExtractOperableItems(List<object> objects)
        {
            Type type = typeof(FireFormInterfaces.Forms2026.I_1099_B);

            return objects.Where(q => type.IsAssignableFrom(q.GetType())).Select(q => (FireFormInterfaces.Forms2026.I_1099_B)q).ToList();
        }

        public System.IO.Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            List<FireFormInterfaces.Forms2026.I_1099_B> printableItems = ExtractOperableItems(forms);

            // An input holding no 1099-B forms, such as a list of only other form types, is
            // rejected before any template is opened.
            if (printableItems.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            List<List<FieldData>> printableForms = new List<List<FieldData>>();

            foreach (var item in printableItems)
            {
                // ToFieldData is reached through the concrete _1099_B class, so each item must be
                // that class and not just an implementer of the interface.
                _1099_B form = item as _1099_B;
                List<FieldData> fieldData = form.ToFieldData();
                printableForms.Add(fieldData);
            }

            // FormKind picks FillFormsData's branch: SingleRecipientPerPage repeats each form in
            // every slot of its own page, and any other kind packs consecutive forms into slots.
            List<List<FieldData>> data = FillFormsData(printableForms, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.SingleRecipientPerPage, parameters.DefaultData);
            var assembly = Assembly.GetExecutingAssembly();
            Stream resourceStream = assembly.GetManifestResourceStream(RESOURCE_NAME);

            // The generator gets the template stream, the draft flag, and whether the print type
            // is INTERNAL.
            Generate generatePDF = new Generate(resourceStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.INTERNAL);
            // One ApplyDataToPage call per page list, in the order FillFormsData produced them.
            foreach (var form in data)
            {
                generatePDF.ApplyDataToPage(form);
            }

            // Write PDF to temp file then read into memory stream
            string tempPath = System.IO.Path.GetTempFileName();
            // Save writes into the temp file that GetTempFileName already created; its bytes are
            // then read whole into memory so the file can be deleted before returning.
            generatePDF.Save(tempPath);
            var ms = new System.IO.MemoryStream(System.IO.File.ReadAllBytes(tempPath));
            // The byte-array constructor already starts at position 0; the reset makes the read
            // position explicit for callers.
            ms.Position = 0;
            System.IO.File.Delete(tempPath);

            return ms;
        }

        /// <summary>
        /// Prepares the pages the same way as PrintToPDF, but sends them to printing instead of
        /// returning a stream.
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

            List<string> filePaths = generatePDF.SaveToFiles();
            // The saved file paths go to Render along with the pre-printed position and size
            // offsets, and PrintPdf runs the job.
            Render render = new Render(filePaths, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            render.PrintPdf();
        }

        /// <summary>
        /// Builds one List&lt;FieldData&gt; per page. Fields are cloned, and a name containing "#"
        /// gets its slot number appended, so "Box1#" in slot 1 becomes "Box1#1". The renames
        /// therefore never touch the forms' own field lists.
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage, List<FieldData> defaultData)
        {
            List<List<FieldData>> returnData = new List<List<FieldData>>();

            if (sameRecipientPerPage)
            {
                foreach (var item in data)
                {
                    List<FieldData> fieldData = new List<FieldData>();

                    // In same-recipient mode the form's fields are cloned once per slot, so with
                    // numberOfFormsPerPage at 1 each page holds one copy with suffix 1.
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

                        // Every default field is appended after each slot, unfiltered and not
                        // cloned.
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
                // In packing mode, formNo is the current slot and runs from 1 to
                // numberOfFormsPerPage across consecutive forms.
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
                        // Only defaults whose name ends with the slot number are added. In slot 1,
                        // "Payer#1" is kept and "Payer#2" is dropped, but "Payer#11" also matches.
                        var slotDefaults = defaultData.Where(q => q.Name.EndsWith(formNo.ToString())).ToList();
                        fieldData.AddRange(slotDefaults);
                    }

                    // A full page is flushed and the slot reset; with one form per page this fires
                    // for every form, so three forms give three pages.
                    if (formNo >= numberOfFormsPerPage)
                    {
                        returnData.Add(fieldData);
                        // Set to 0 because the increment below brings it back to 1 for the next
                        // form.
                        formNo = 0;
                        fieldData = new List<FieldData>();
                    }

                    formNo += 1;
                }

                // Keeps a partly filled last page; with one form per page the buffer is always
                // empty here, so nothing extra is added.
                if (fieldData.Count > 0)
                {
                    returnData.Add(fieldData);
                }
            }

            return returnData;
        }
    }
}
