tinymce.init({
  selector: "textarea.tinymce-simple",
  plugins: "paste",
  external_plugins: {
    lemoonlink: "../../tinymce/plugins/lemoonlink/plugin.js"
  },
  menubar: false,
  toolbar: "bold italic | lemoonlink unlink",
  relative_urls: false
});
