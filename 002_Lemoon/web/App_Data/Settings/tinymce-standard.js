tinymce.init({
  selector: "textarea.tinymce-standard",
  plugins: "lists paste code",
  external_plugins: {
    lemoonlink: "../../tinymce/plugins/lemoonlink/plugin.js",
    lemoonimage: "../../tinymce/plugins/lemoonimage/plugin.js"
  },
  menubar: false,
  toolbar: "undo redo | formatselect | bold italic | bullist numlist | lemoonlink unlink lemoonimage | code",
  relative_urls: false
});
