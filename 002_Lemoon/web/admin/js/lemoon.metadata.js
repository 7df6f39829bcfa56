// Meta data editors (MetaData, CustomSettings controls), which include this script: their rows of key, type and value
// are plain form fields posted as mkey{name}, mtyp{name} and mval{name}, with one empty row for a new entry; an entry
// whose key is emptied is dropped on save. No script is needed for them.
