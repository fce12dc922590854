-- Schema of the "Neo" database that DaltavanNetworkExporter and DaltavanNetworkAlignment read.
CREATE EXTENSION IF NOT EXISTS postgis;

CREATE TABLE IF NOT EXISTS "NODE" (
    id bigint PRIMARY KEY,
    xcoordinate double precision,
    ycoordinate double precision,
    description text,
    geom geometry
);

CREATE TABLE IF NOT EXISTS "LINK" (
    id bigint PRIMARY KEY,
    fromnodeno bigint,
    tonodeno bigint,
    transportsystemset text,
    link_classification_id bigint,
    link_classification_name text,
    link_hierarchy_id bigint,
    link_hierarchy_name text,
    name text,
    length double precision,
    speedlimit bigint,
    numberoflanes bigint,
    numberofoutboundlanes bigint,
    temporaryattributes text,
    free_flow_speed real,
    geom geometry
);

CREATE TABLE IF NOT EXISTS "TURN" (
    id bigint PRIMARY KEY,
    fromlinkno bigint,
    vianodeno bigint,
    tolinkno bigint,
    transportsystemset text,
    validitytime text,
    geom geometry
);
